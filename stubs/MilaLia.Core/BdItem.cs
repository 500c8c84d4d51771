// Stand-in for the maker's core library (MilaLia.Core), which is not to be had here: the names of the
// databases whose connection strings SQL keeps.
namespace MilaLia.Core.Shared
{
    public enum BdItem
    {
        /// <summary>The document store of the communications' records.</summary>
        CnnSiso,

        /// <summary>The database of the attachments and of the migrations' history.</summary>
        CentralDB
    }
}
