#nullable disable

using System;
using GALREVAN.SWarehouse.Entities.Enums;

namespace GALREVAN.SWarehouse.Entities
{
    /// <summary>
    /// Text form of <see cref="StockStateEnum"/> kept in the entities' <c>State</c> columns beside <c>StateObj</c>.
    /// </summary>
    internal static class StockStateText
    {
        /// <summary>
        /// Reads a state name in any case ("done", "Done"); false for empty or unknown text.
        /// </summary>
        public static bool TryParse(string text, out StockStateEnum state)
        {
            state = default;
            if (string.IsNullOrWhiteSpace(text))
            {
                return false;
            }

            return Enum.TryParse(text.Trim(), true, out state) && Enum.IsDefined(state);
        }
    }
}
