/*
 * Looks up levels by name in the active design file. Level objects come through the interop object
 * model, while line style and LevelId come through the DgnPlatform level cache.
 */
using System;
using Bentley.Interop.MicroStationDGN;
using Bentley.DgnPlatformNET;

namespace PlaceBlockGroup
{
    public static class Levels
    {
        public static Level LevelFromName(string levelName)
        {
            try
            {
                return Program.microstation.ActiveDesignFile.Levels.Find(levelName, null);
            }
            catch
            {
                Console.WriteLine("Level [" + levelName + "] not found. Setting element to level 0.");
            }
            // This is reached only when Find throws, and it falls back to the level named
            // "Default".
            return Program.microstation.ActiveDesignFile.Levels.Find("Default", null);
        }

        public static LevelDefinitionLineStyle LineStyleParamsFromLevelName(string levelName)
        {
            LevelHandle newlhandle = Program.ActiveDgnFile.GetLevelCache().GetLevelByName(levelName, true);
            return newlhandle.GetByLevelLineStyle();
        }

        public static LevelId LevelIdFromName(string levelName)
        {
            LevelHandle newlhandle = Program.ActiveDgnFile.GetLevelCache().GetLevelByName(levelName, true);
            if (newlhandle != null) return newlhandle.LevelId;
            // A missing level gives LevelId 0 rather than null.
            return (LevelId)0;
        }

    }
}
