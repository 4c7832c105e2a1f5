/*
 * Holds the agent's settings, meaning the Obdevo connection details plus whatever BaseConfig
 * carries, and moves them to and from an obdevo.config XML file. ReadFromXmlFile loads the file,
 * records its directory as ConfigPath and decrypts the stored password. It falls back to a
 * localhost default when nothing usable is found. WriteToXmlFile encrypts the password only for
 * the serialized copy and then restores the plain value. ToString masks it in the same way, so the
 * in-memory password stays in clear text.
 */
using System;
using System.IO;
using System.Reflection;
using log4net;
using Utilities;

namespace Obdevo
{
    public class Config : BaseConfig
    {
        private static readonly ILog LOG = LogManager.GetLogger(typeof(Config));
        public const string OBDEVO_CONFIG_FILE_NAME = "obdevo.config";

        /// <summary>
        /// Creates an empty Obdevo section so callers can fill its fields without a null check.
        /// </summary>
        public Config()
        {
            this.Obdevo = new ObdevoConfig();
        }

        public Config(string obdevoHostname, int obdevoPort, string path)
        {
            this.Obdevo = new ObdevoConfig();
            this.Obdevo.Hostname = obdevoHostname;
            this.Obdevo.Port = obdevoPort;
            base.ConfigPath = path;
        }

        public ObdevoConfig Obdevo { get; set; }

        /// <summary>
        /// Both the Obdevo section and the base settings must be valid; the Obdevo check runs
        /// first.
        /// </summary>
        public bool IsValid()
        {
            return this.Obdevo.IsValid() && base.IsValid();
        }

        public static Config ReadFromXmlFile(string path)
        {
            Config config = null;
            // A null path means the directory of the running assembly.
            path = path ?? Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            var file = Path.Combine(path, OBDEVO_CONFIG_FILE_NAME);

            LOG.Debug("Read config from XML file : " + file);
            if (File.Exists(file))
            {
                try
                {
                    var s = FileUtils.ReadFile(file);
                    if (!string.IsNullOrWhiteSpace(s))
                    {
                        config = XmlUtils.LoadFromXMLString<Config>(s);
                        config.ConfigPath = path;
                        try
                        {
                            // A failed decryption is only logged, and the password keeps the value
                            // read from the file.
                            config.Obdevo.Password = EncryptionUtils.Decrypt(config.Obdevo.Password);
                        }
                        catch (Exception e)
                        {
                            LOG.Warn("Unable to decrypt obdevo password: " + e.ToString());
                        }
                    }
                }
                catch (Exception e)
                {
                    LOG.Error("Error reading AccountingServiceConfig : " + file, e);
                }
            }

            return config ?? new Config("127.0.0.1", 2131, path);
        }

        public void WriteToXmlFile(string path)
        {
            if (!string.IsNullOrWhiteSpace(path)) ConfigPath = path;
            var file = Path.Combine(ConfigPath, OBDEVO_CONFIG_FILE_NAME);

            // The encrypted value exists only while serializing; the caller's plain password is
            // put back after the write.
            var p = this.Obdevo.Password;
            this.Obdevo.Password = EncryptionUtils.Encrypt(p);
            var s = XmlUtils.ToXml<Config>(this);
            FileUtils.WriteInFile(file, s);
            this.Obdevo.Password = p;
        }

        public override string ToString()
        {
            var p = this.Obdevo.Password;
            // The mask is in place only while the base text is built, and the real password is
            // restored before returning.
            this.Obdevo.Password = "*****";
            var r = base.ToString();
            this.Obdevo.Password = p;
            return r;
        }
    }
}
