/*
 * Holds one spreadsheet row of document data, and the login account used by the browser
 * automation.
 */
using QuasaRix.Datastore;
using System;
using System.Linq;

namespace QuasaRix.Model
{
    internal class GOVDoc
    {
        public string Order { get; set; }
        public string DocType { get; set; }
        public string[] SelectedFiles { get; set; } = Array.Empty<string>();
        public string Signer { get; set; }
        public string[] Places { get; set; } = Array.Empty<string>();
        public string Description { get; set; }
        public bool IsImported { get; set; }
        public string DocId { get; set; }
        public bool IsForwarded { get; set; }

        /// <summary>
        /// Summary logged for each row by LoadExcels; a blank Places cell is shown as an empty
        /// list.
        /// </summary>
        public override string ToString()
        {
            return $"Loại VB = {DocType} | Số File Đính Kèm = {SelectedFiles.Length} | Nơi Nhận {string.Join(",", this.Places)}";
        }
    }

    public class QLVBAccount
    {
        public string Username { get; set; }
        public string Password { get; set; }
        public string Signer { get; set; }
        /// <summary>
        /// The password is always masked, so the account can be logged without exposing it.
        /// </summary>
        public override string ToString()
        {
            return "Tên đăng nhập: " + this.Username + ". Mật khẩu: ******";
        }
    }
}
