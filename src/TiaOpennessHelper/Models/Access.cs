/*
 * Holds an access's scope text, its Symbol and an identifier string, on top of what Member
 * provides.
 */
namespace TiaOpennessHelper.Models
{
    public class Access : Member
    {
        public string AccessScope { set; get; }
        public Symbol AccessSymbol { set; get; }
        public string UId { set; get; }
    }
}
