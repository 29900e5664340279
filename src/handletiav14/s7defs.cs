/*
 * Holds path strings, one per exported document kind: PLC data types, global and instance data
 * blocks, tag tables, FBs and FCs.
 */
namespace handletiav14
{
    static class s7defs
    {
        /**
         * @brief Defines the type of siemens controller data types
         */
        public const string ControllerDatatype   = "/Document/SW.Types.PlcStruct";
        /// <summary>
        /// Global and instance data blocks have separate paths, so one path does not match the
        /// other.
        /// </summary>
        public const string DataBlock            = "/Document/SW.Blocks.GlobalDB";
        public const string InstanceDB           = "/Document/SW.Blocks.InstanceDB";
        public const string ControllerTagTable   = "/Document/SW.Tags.PlcTagTable";
        public const string CodeBlock            = "/Document/SW.Blocks.FB";
        public const string Function             = "/Document/SW.Blocks.FC";
    }
}
