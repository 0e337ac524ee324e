/*
 * A plain data holder of four strings describing the system and operating system, with no logic.
 */
namespace Passwarden.App.Models{
    public class VersionModel{
        public string SystemProductName { get; set; }
        public string SystemSku { get; set; }
        public string FriendlyName { get; set; }
        public string  OperatingSystem { get; set; }

    }
}
