/*
 * Plain holder for a single settable boolean flag, IDIsInDataBase.
 */
using System.Runtime.Serialization.Json;

namespace PocketGameDeveloper.src.UI.Screens.GameCreation
{
    public class JsonUpdateInfo
    {
        public bool IDIsInDataBase { get; set; }
    }
}
