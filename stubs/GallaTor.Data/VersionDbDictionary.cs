// Replacement for the maker's data framework, which cannot be had here: the versions of the
// databases, as the calling program knows them.

using System.Collections.Generic;

namespace GallaTor.Data
{
    /// <summary>
    /// Database id to the version that the database is at. An upgrader reads its neighbours'
    /// versions here (a missing id counts as 0) and writes its own database's version here.
    /// </summary>
    public class VersionDbDictionary : Dictionary<string, int>
    {
    }
}
