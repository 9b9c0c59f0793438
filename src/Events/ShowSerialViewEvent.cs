/*
 * Message object that wraps one SerialList, set once by its constructor.
 */
namespace seldanix.Events
{
    class ShowSerialViewEvent
    {
        public SerialList serialList;
        public ShowSerialViewEvent(SerialList _serialList)
        {
            this.serialList = _serialList;
           
        }
    }
}
