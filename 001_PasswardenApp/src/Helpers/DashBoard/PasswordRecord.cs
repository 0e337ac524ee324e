using RpcClientExtended.DataObjects;

namespace Passwarden.App.Helpers.DashBoard
{
    /// <summary>
    /// Класс для связки записи и пароля.
    /// Используется при сборе статистики.
    /// </summary>
    public class PasswordRecord : DashBoardRecord
    {
        /// <summary>
        /// Stores the given values unchanged; null arguments are kept as null.
        /// </summary>
        public PasswordRecord(VaultRecord record, string password, string name, SettingsExpires settings)
        {
            this.record = record;
            this.password = password;
            this.name = name;
            this.settings = settings;
        }
        /// <summary>
        /// Пароль
        /// </summary>
        public string password { get; set; }
        /// <summary>
        /// Имя записи (для идентификации ресурса)
        /// </summary>
        public string name { get; set; }
        /// <summary>
        /// Получение срока действия пароля
        /// </summary>
        public SettingsExpires settings { get; set; }
    }
}
