/*
 * Declares the interface through which a Dolby mode capability response is fetched.
 */
using System.Xml.Serialization;

namespace EvveNix.DolbyThreeMode
{
    internal interface IDolbyMode
    {
        DolbyModeResponse GetDolbyModeCapability();
    }
}
