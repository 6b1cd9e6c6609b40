/*
 * Carries one event from the translators to their consumers: a three-slot string array whose slot
 * 0 holds the command name, an untyped camera object and an operation mode. The constructor sets
 * all three slots to empty strings and the mode to RegularMode.
 */
using System;

namespace Evvovik.Business.Siucom.Contracts
{
    public class VideoEvent
    {
        public enum OperationMode
        {
            RegularMode,
            TestMode,
            Preview
        }

        public VideoEvent()
        {
            this.MessageParams = new string[3];
            this.MessageParams[0] = string.Empty;
            this.MessageParams[1] = string.Empty;
            this.MessageParams[2] = string.Empty;
            this.Mode = OperationMode.RegularMode;
        }

        public string[] MessageParams { get; set; }

        public Object Camera { get; set; }

        public OperationMode Mode { get; set; }
    }
}
