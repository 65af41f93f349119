/*
 * Stack-light settings for one stack: a start and end range plus an enabled flag.
 */
using System;

namespace LuggageBox.BasicStructure.Entities {
    public class StackLightModel {
        public StackLightModel() {}

        /// <summary>
        /// Assigns a new random id, sets both range ends to 0 and enables the light.
        /// </summary>
        public StackLightModel(Guid stackId) {
            Id = Guid.NewGuid();
            StackId = stackId;
            StartRange = 0;
            EndRange = 0;
            Enabled = true;
        }

        public Guid Id { get; set; }
        public Guid StackId { get; set; }
        public int StartRange { get; set; }
        public int EndRange { get; set; }
        public bool Enabled { get; set; }
    }
}
