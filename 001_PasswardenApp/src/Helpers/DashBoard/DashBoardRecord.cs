using RpcClientExtended.DataObjects;

namespace Passwarden.App.Helpers.DashBoard
{
    /// <summary>
    /// Абстрактный родительский класс для связки записи и пароля.
    /// Используется при сборе статистики.
    /// </summary>
    public abstract class DashBoardRecord
    {
        /// <summary>
        /// Запись
        /// </summary>
        public VaultRecord record { get; set; }
    }
}
