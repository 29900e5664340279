/*
 * Plain data record for a call: name, block type, call type and identifier strings.
 */
namespace TiaOpennessHelper.Models
{
    public class CallRef
    {
        public string Name { get; set; }
        public string BlockType { get; set; }
        public string CallType { get; set; }
        public string UId { get; set; }
    }
}
