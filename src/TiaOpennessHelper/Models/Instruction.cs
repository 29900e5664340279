/*
 * Pairs an instruction name with an identifier; the constructor requires both, though each setter
 * stays public.
 */
namespace TiaOpennessHelper.Models
{
    public class Instruction
    {
        public string InstructionName { set; get; }
        public string UId { get; set; }
        public Instruction(string name, string uId)
        {
            InstructionName = name;
            UId = uId;
        }
    }
}
