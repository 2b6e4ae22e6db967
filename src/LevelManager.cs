/*
 * Maps experience points to a player level and a badge sprite using a fixed table of twenty
 * levels, each paired with the minimum XP needed to reach it. Every lookup rebuilds the table
 * through LevelMaps, and GetLevelByXp checks the first and last entries as bounds before searching
 * the rest.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class Levels
{
    public static List<LevelMap> LevelMaps
    {
        get
        {
            // Each read builds a new list, so changes made to a returned list are not kept.
            return new List<LevelMap>
            {
                new LevelMap(1, 600),
                new LevelMap(2, 2000),
                new LevelMap(3, 4200), 
                new LevelMap(4, 7200), 
                new LevelMap(5, 10000), 
                new LevelMap(6, 15000), 
                new LevelMap(7, 20000), 
                new LevelMap(8, 26000), 
                new LevelMap(9, 32000), 
                new LevelMap(10, 40000), 
                new LevelMap(11, 48000), 
                new LevelMap(12, 56000), 
                new LevelMap(13, 66000), 
                new LevelMap(14, 76000), 
                new LevelMap(15, 86000), 
                new LevelMap(16, 98000), 
                new LevelMap(17, 110000), 
                new LevelMap(18, 122000), 
                new LevelMap(19, 136000),
                new LevelMap(20, 150000)
            };
        }
    }

    public static int GetMaxLevel()
    {
        return LevelMaps.Count;
    }

    public static int GetMinXPForLevel(int level)
    {
        LevelMap map = LevelMaps.FirstOrDefault(x => x.Level == level);
        // Unknown levels, including 0, yield 0.
        return map != null ? map.MinXP : 0;
    }

    public static int GetLevelByXp(int xp)
    {
        if (xp < LevelMaps.FirstOrDefault(x => x.Level == 1).MinXP)
        {
            return 0;
        }
        if (xp > LevelMaps.FirstOrDefault(x => x.Level == GetMaxLevel()).MinXP)
        {
            return GetMaxLevel();
        }
        // Picks the highest level whose minimum is reached; for 5000 XP, levels 1 to 3 qualify
        // (600, 2000, 4200), giving 3.
        return LevelMaps.Where(x => x.MinXP <= xp).ToList().Max(x => x.Level);
    }

    public static int GetLevelByXp(float xp)
    {
        // The cast truncates, so 599.9 becomes 599 and returns level 0.
        return Levels.GetLevelByXp((int)xp);
    }

    public static Sprite GetLevelImage(int level)
    {
        // Any level above the table size shares the max-rank badge.
        if (level > GetMaxLevel())
        {
            return Resources.Load<Sprite>("Badges/maxrank");
        }
        return Resources.Load<Sprite>("Badges/" + level);
    }
}

public class LevelMap
{

    public LevelMap(int level, int xp)
    {
        Level = level;
        MinXP = xp;
    }

    public int Level { get; set; }
    public int MinXP { get; set; }

}
