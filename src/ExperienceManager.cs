using FSG.Log;

/// <summary>
/// The player's XP and level. The XP is kept in PlayerStatisticsManager's statistics
/// (CurrentPlayerExp), so it is saved to disk and to PlayFab with them.
/// Level n (0-based) needs XP_PER_LEVEL * (n + 1) more XP than level n - 1: levels end at 100,
/// 300, 600, 1000... total XP.
/// </summary>
public class ExperienceManager : FSGSingleton<ExperienceManager>
{
    public const int XP_PER_LEVEL = 100;

    /// <summary>Total XP earned.</summary>
    public int CurrentExp
    {
        get { return FSGSingleton<PlayerStatisticsManager>.Instance.Statistics.CurrentPlayerExp; }
    }

    public void AddPlayerExp(uint exp)
    {
        PlayerStatisticsManager stats = FSGSingleton<PlayerStatisticsManager>.Instance;
        stats.Statistics.CurrentPlayerExp += (int)exp;
        stats.SavePlayerStatsChanges();
        FSGDebug.LogFormat("Added {0} XP. Total {1}, level {2}.", exp, CurrentExp, GetPlayerLevel() + 1);
    }

    /// <summary>0-based level for the current XP.</summary>
    public int GetPlayerLevel()
    {
        int exp = CurrentExp;
        int level = 0;
        while (exp >= GetNextLevelMaxExp(level))
        {
            level++;
        }
        return level;
    }

    /// <summary>Level, how far into it (0-1) and the total XP.</summary>
    public void GetPlayerLevel(ref int level, ref float normToLevel, ref int exp)
    {
        exp = CurrentExp;
        level = GetPlayerLevel();
        int start = GetNextLevelMaxExp(level - 1);
        normToLevel = (float)(exp - start) / (GetNextLevelMaxExp(level) - start);
    }

    /// <summary>Total XP at which the level ends (0 for level -1).</summary>
    public int GetNextLevelMaxExp(int level)
    {
        return level < 0 ? 0 : XP_PER_LEVEL * (level + 1) * (level + 2) / 2;
    }
}
