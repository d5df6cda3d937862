/*
 * Writes a small XML settings file, reads it into typed properties through
 * ConfigModelBase<UnitTestConfig>, then updates one key and checks both the object returned by Get
 * and the file text. A second test pins the password hash format of EncryptHelper.MD5.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ValsaLia.Utils;
using Xunit;

namespace ValsaLia.Tests.Utils
{
    // Settings files under /Config are read and written through ConfigModelBase<T> and XmlHelper;
    // logins store MD5 password hashes.
    public class ConfigAndPasswordTests
    {
        /// <summary>
        /// The path is taken relative to the application base directory, which is where the test
        /// writes the file.
        /// </summary>
        [ConfigFile("/Config/UnitTest.config")]
        public class UnitTestConfig
        {
            public string Name { get; set; }
            public int PageSize { get; set; }
            public bool Open { get; set; }
        }

        [Fact]
        public void Config_file_is_read_into_typed_properties_and_updated_in_place()
        {
            var file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config", "UnitTest.config");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            // Element names are the property names with a lower-case first letter, and the boolean
            // is written as 1.
            File.WriteAllText(file, "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<configuration>\n  <name>site</name>\n  <pageSize>20</pageSize>\n  <open>1</open>\n</configuration>");

            var config = ConfigModelBase<UnitTestConfig>.Get();
            Assert.Equal("site", config.Name);
            Assert.Equal(20, config.PageSize);
            Assert.True(config.Open);

            // Keys are property names. The key that matches no property is not written to the
            // file.
            ConfigModelBase<UnitTestConfig>.UpdateFile(new Dictionary<string, string> { { "PageSize", "30" }, { "Unknown", "x" } });
            Assert.Equal(30, ConfigModelBase<UnitTestConfig>.Get().PageSize);
            Assert.Contains("<pageSize>30</pageSize>", File.ReadAllText(file));
            Assert.DoesNotContain("Unknown", File.ReadAllText(file));
        }

        [Fact]
        public void Password_hash_is_lower_case_hex_md5_of_utf8()
        {
            // Standard MD5 digests of these inputs, written as lower-case hex.
            Assert.Equal("21232f297a57a5a743894a0e4a801fc3", EncryptHelper.MD5("admin"));
            Assert.Equal("e10adc3949ba59abbe56e057f20f883e", EncryptHelper.MD5("123456"));
        }
    }
}
