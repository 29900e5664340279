namespace TiaOpennessHelper.Models
{
    /// <summary>
    /// Base of the members found in a network, such as an Access.
    /// </summary>
    public class Member
    {
    }
}
