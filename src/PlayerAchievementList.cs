using System.Collections.Generic;

namespace seldanix
{
    /// <summary>
    /// The player's unlocked achievements of one game; bindExtId is null while no external
    /// platform account is bound.
    /// </summary>
    public class PlayerAchievementList : List<PlayerAchievement>
    {
        public string bindExtId;
    }

    public class PlayerAchievement
    {
        public uint m_game_id;
        public string m_name;
        public string m_createdTime;
    }
}
