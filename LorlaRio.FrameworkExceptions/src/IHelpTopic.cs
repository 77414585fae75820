namespace LorlaRio.FrameworkExceptions
{
   /// <summary>
   /// A help page and an optional anchor in it, as both HelpTopic classes give them.
   /// </summary>
   public interface IHelpTopic
   {
      string Url { get; }

      string Anchor { get; }

      string RelativeUrl { get; }
   }
}
