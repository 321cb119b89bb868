using BepInEx.Configuration;
using UnityEngine;

namespace PersonalChestHeeler.Configuration
{
    /// <summary>
    /// Configuration Manager drawer for the free-text recipe strings.
    /// </summary>
    public static class RecipeConfigDrawer
    {
        /// <summary>
        /// Draws a text field over the entry's string value and writes an edit back to the entry.
        /// Configuration Manager calls this each time it draws a recipe entry.
        /// </summary>
        public static void Draw(ConfigEntryBase entry)
        {
            string current = (string)entry.BoxedValue;
            string edited = GUILayout.TextField(current);
            // Only a real edit is written, so drawing alone never raises SettingChanged or saves.
            if (edited != current)
            {
                entry.BoxedValue = edited;
            }
        }
    }
}
