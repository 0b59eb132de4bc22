namespace Evratra.Secretary.Common
{
    using System.Collections.Generic;

    /// <summary>
    /// The domain objects of a multiple selection.
    /// </summary>
    public class LDocumentSet : List<object>
    {
    }
}
