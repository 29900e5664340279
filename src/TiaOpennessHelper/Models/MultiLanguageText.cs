namespace TiaOpennessHelper.Models
{
    /// <summary>
    /// A text of a network, such as its title or comment.
    /// </summary>
    public class MultiLanguageText
    {
    }
}
