using System;
using System.IO;
using App;
using Common.Core.Serialization;
using Xunit;

namespace Tests
{
    public sealed class ProgramSettingsTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "settings-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(_folder))
                Directory.Delete(_folder, true);
        }

        private static DeviceCollection Devices()
        {
            return new DeviceCollection
            {
                Devices = new DeviceInfoList { new DeviceInfo { Udid = "00008030-001A", DeviceName = "Phone", Model = "iPhone12,1", WakeupToken = new byte[] { 1, 2, 3 }, IsWiFiConnectionSupported = true } }
            };
        }

        private static void AssertDevices(DeviceCollection devices)
        {
            DeviceInfo device = Assert.Single(devices.Devices);
            Assert.Equal("00008030-001A", device.Udid);
            Assert.Equal("Phone", device.DeviceName);
            Assert.Equal("iPhone12,1", device.Model);
            Assert.Equal(new byte[] { 1, 2, 3 }, device.WakeupToken);
            Assert.True(device.IsWiFiConnectionSupported);
            Assert.True(device.IsWiFiConnectionAllowed);
        }

        [Fact]
        public void SettingsAndAppDataSavedAreLoadedAgain()
        {
            string settingsFile = Path.Combine(_folder, "settings.xml");
            string dataFile = Path.Combine(_folder, "data.xml");
            var settings = new ProgramSettings { DevicesData = Devices(), ProgramRunNumber = 3, PreferMp3 = true, ProgramVersionValue = new Version(2, 1) };
            Assert.True(settings.Save(new XmlFileSettingsSaver(settingsFile)));
            Assert.True(new AppData { DevicesData = Devices() }.Save(new XmlFileSettingsSaver(dataFile)));

            ProgramSettings loaded = ProgramSettings.Load(new XmlFileSettingsSaver(settingsFile));
            Assert.NotSame(settings, loaded);
            AssertDevices(loaded.DevicesData);
            Assert.Equal(3, loaded.ProgramRunNumber);
            Assert.True(loaded.PreferMp3);
            Assert.Equal(new Version(2, 1), loaded.ProgramVersionValue);
            Assert.Equal(settings.DirectoryToSave, loaded.DirectoryToSave);
            AssertDevices(AppData.Load(new XmlFileSettingsSaver(dataFile)).DevicesData);
        }

        [Fact]
        public void LoadAndSaveFollowTheSaver()
        {
            // nothing saved yet
            var saver = new XmlFileSettingsSaver(Path.Combine(_folder, "settings.xml"));
            Assert.Null(ProgramSettings.Load(saver));

            // a second load with the same saver returns the object already loaded
            new ProgramSettings().Save(new XmlFileSettingsSaver(Path.Combine(_folder, "settings.xml")));
            ProgramSettings loaded = ProgramSettings.Load(new XmlFileSettingsSaver(Path.Combine(_folder, "settings.xml")));
            Assert.Same(loaded, ProgramSettings.Load(ProgramSettings.SettingsSaver));
            Assert.Same(loaded, ProgramSettings.Load());

            // no saver
            ProgramSettings.SettingsSaver = null;
            Assert.False(new ProgramSettings().Save());
        }
    }
}
