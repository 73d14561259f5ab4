/*
 * Delegate shape for handlers notified of a created object, receiving its sender and the new
 * object.
 */
namespace SilverlightSnoop {
    public delegate void OnObjectCreatedEvent(object sender, object created);
}
