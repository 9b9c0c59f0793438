/*
 * Carries one GameListViewEventType value, given at construction and exposed as the public type
 * field.
 */
namespace seldanix.Events
{
    class GameListViewEvent
    {
        public GameListViewEventType type;
            
        public GameListViewEvent(GameListViewEventType _type)
        {
            this.type = _type;
        }
      
    }
}
