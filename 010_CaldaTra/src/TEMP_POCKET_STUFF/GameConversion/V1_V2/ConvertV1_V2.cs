using CaldaTra.Engine.GameConversion;
using CaldaTra.Engine.MapParsing.Tiled.Data;
using CaldaTra.Engine.MapParsing.Tiled.Data.Properties;
using CaldaTra.Engine.MapParsing.Tiled.Parsing;
using CaldaTra.Engine.Systems;
using CaldaTra.TEMP_POCKET_STUFF.GameConversion.V1_V2.CustomProperties;
using CaldaTra.Utility.HelperMethods;
using CaldaTra.Utility.Reflecting;
using CaldaTra.Utility.ReportingStatus;
using CaldaTra.Utility.Write;
using System.Xml.XPath;

namespace CaldaTra.TEMP_POCKET_STUFF.GameConversion.V1_V2
{
    /// <summary>
    /// Conversion task whose execution currently performs no work.
    /// </summary>
    public class ConvertV1_V2 : BaseConversionTask
    {
        public ConvertV1_V2()
        {

        }
        public override void DoExecute()
        {

        }
    }
}
