/*
 * Checks that an interlock list reports the most recently set mode as current, and that the
 * web-configurable type carries its API attribute name.
 */
using System.Reflection;
using SOLNOTEC.BaseClass;
using SOLNOTEC.BaseClass.EntityModel;
using SOLNOTEC.SDK;
using SOLNOTEC.SDK.Device;
using Xunit;

namespace SOLNOTEC.Tests
{
    public class SdkTests
    {
        /// <summary>
        /// An owner with no members is enough to construct the list.
        /// </summary>
        class Owner : ICPLLCOwner { }

        [Fact]
        public void InterlockListMakesTheModeSetCurrent()
        {
            var list = new CPLLCSDKDeviceListInterlock(new Owner(), new SOLNOTECListButtonsDevice { Name = "Modes" }, "mode");
            // Current is empty until the first setMode, and each later call replaces it.
            Assert.Equal(string.Empty, list.Current);
            list.setMode("Movies");
            list.setMode("Music");
            Assert.Equal("Music", list.Current);
        }

        [Fact]
        public void WebConfigurableCarriesItsApiName()
        {
            Assert.Equal("webConfigurable", typeof(SOLNOTECWebConfigurable).GetCustomAttribute<SOLNOTECApiAttribute>().name);
        }
    }
}
