#nullable disable

using System;
using GALREVAN.SWarehouse.Entities.Enums;

namespace GALREVAN.SWarehouse.Entities
{
    /// <summary>
    /// The state of an entity, stored twice (queries filter on either member): <c>State</c>, its name, and
    /// <c>StateObj</c>. Setting either rewrites the other. A name written in any case ("done", copied from a picking)
    /// sets the state and is kept in the entity's own form; empty text, or text that names no state, keeps the current state.
    /// </summary>
    internal class StockStateText
    {
        /// <summary>
        /// Fixed at construction; text written in any case is always stored in this form.
        /// </summary>
        private readonly bool lowerCase;
        private string text;
        private StockStateEnum value;

        /// <param name="lowerCase">names stored in lower case ("done") rather than as the member name ("Done")</param>
        public StockStateText(bool lowerCase = false)
        {
            this.lowerCase = lowerCase;
            // Text starts as the default state's name, so it holds a name before any write.
            text = Name(default);
        }

        public string Text
        {
            get => text;
            set
            {
                // Input is trimmed and matched ignoring case, so " DONE " sets Done. IsDefined
                // rejects numeric text that TryParse accepts but that names no member.
                if (!string.IsNullOrWhiteSpace(value) && Enum.TryParse(value.Trim(), true, out StockStateEnum state) && Enum.IsDefined(state))
                {
                    Value = state;
                }
                else
                {
                    // Rejected text restores the current state's name, so Text and Value never
                    // disagree.
                    text = Name(this.value);
                }
            }
        }

        public StockStateEnum Value
        {
            get => value;
            set
            {
                this.value = value;
                text = Name(value);
            }
        }

        private string Name(StockStateEnum state) => lowerCase ? state.ToString().ToLower() : state.ToString();
    }
}
