using RpcClientExtended.DataObjects;
using System;

namespace Passwarden.App.Helpers.DashBoard
{
    /// <summary>
    /// Класс для связки записи и даты с учетом срока действия пароля.
    /// Используется при сборе статистики.
    /// </summary>
    public class DateRecord : DashBoardRecord
    {
        /// <summary>
        /// The date is stored as given, without conversion between local and UTC time.
        /// </summary>
        public DateRecord(VaultRecord record, DateTime date)
        {
            this.record = record;
            this.date = date;
        }
        /// <summary>
        /// Дата
        /// </summary>
        public DateTime date { get; set; }

    }
}
