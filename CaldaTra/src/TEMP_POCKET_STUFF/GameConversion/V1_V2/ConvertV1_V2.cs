/*
 * Defines a BaseConversionTask subclass whose constructor and DoExecute override have empty
 * bodies.
 */
using CaldaTra.Engine.GameConversion;
using CaldaTra.Engine.Systems;
using System.Xml.XPath;

namespace CaldaTra.TEMP_POCKET_STUFF.GameConversion.V1_V2
{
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
