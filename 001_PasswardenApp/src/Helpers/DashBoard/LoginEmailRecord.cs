using RpcClientExtended.DataObjects;
using System;
using System.Collections.Generic;

namespace Passwarden.App.Helpers.DashBoard
{
    /// <summary>
    /// Класс для связки записи и логина с учетом ссылки на сервис.
    /// Используется при сборе статистики.
    /// </summary>
    public class LoginEmailRecord : DashBoardRecord
    {
        private string u;
        /// <summary>
        /// Строка данных
        /// </summary>
        public string data { get; set; }

        private static string UrlValidation(string strURL)
        {
            if (!(strURL.ToLower().StartsWith("https://") || strURL.ToLower().StartsWith("http://")))
            {
                strURL = "https://" + strURL;
            }
            try
            {
                var uri = new Uri(strURL);
                return uri.Host;
            }
            catch { return ""; }
        }

        /// <summary>
        /// Ссылка на сервис
        /// </summary>
        public string url { get => u; set => u = UrlValidation(value); }
        /// <summary>
        /// Ссылки в password, привязанные к данному сервису
        /// </summary>
        public List<string> irrelevant { get; set; }

        /// <summary>
        /// url may be any object; its ToString text is parsed, and null becomes "".
        /// </summary>
        public LoginEmailRecord(VaultRecord record, string data, object url, List<string> list)
        {
            this.record = record;
            this.data = data;
            if (url != null)
            {
                this.url = url.ToString();
            }
            else
            {
                this.url = "";
            }
            this.irrelevant = list;
        }


    }
}
