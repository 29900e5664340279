/*
 * Groups a network's accesses, instructions, calls, title and comment. The constructor gives every
 * member an empty instance, so callers can add items or read the texts right away without checking
 * for null first.
 */
using System.Collections.Generic;

namespace TiaOpennessHelper.Models
{
    public class Network
    {
        public List<Access> networkAccess { get; set; }
        public List<Instruction> networkInstructions { get; set; }
        public List<CallRef> networkCalls { get; set; }
        public MultiLanguageText NetworkTitle { get; set; }
        public MultiLanguageText NetworkComment { get; set; }
        public Network()
        {
            networkAccess = new List<Access>();
            networkInstructions = new List<Instruction>();
            networkCalls = new List<CallRef>();
            NetworkTitle = new MultiLanguageText();
            NetworkComment = new MultiLanguageText();
        }
    }
}
