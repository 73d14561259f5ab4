/*
 * Shows crash details. The setter always stores the text in a field but copies it to the text box
 * only when that box exists, so text set before the box is available is not shown there.
 */
using System.Windows.Controls;

namespace AGBeltavikInjector
{
    public partial class CrashPage : UserControl
    {
        public CrashPage()
        {
            InitializeComponent();
        }

        private string _CrashDetails;

        public string CrashDetails
        {
            get
            {
                return _CrashDetails;
            }
            set
            {
                _CrashDetails = value;
                if (txtError != null)
                    txtError.Text = _CrashDetails;
            }
        }
    }
}
