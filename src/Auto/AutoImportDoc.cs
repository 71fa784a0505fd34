/*
 * Creates a new draft document per spreadsheet row by filling the web draft form. Run logs in once
 * and opens the draft page. It types the doc type, description and signer with per-character
 * pauses, accepting each autocomplete with Enter. For each recipient place it waits for a matching
 * suggestion, either clicking it or erasing the typed text. It then uploads any files, saves, and
 * writes the returned document ID into the Excel row. The helpers share the page field, which Run
 * must set before WaitForSearchPlaceResult is called.
 */
using QuasaRix.Datastore;
using QuasaRix.Model;
using Newtonsoft.Json.Linq;
using PuppeteerSharp;
using PuppeteerSharp.Input;
using System.Runtime.CompilerServices;

namespace QuasaRix.Auto
{
    internal class AutoImportDoc(ILogable logable, QLVBAccount acc) : AutoDoc(acc, logable)
    {
        /// <summary>
        /// Set once by AutoLogin in Run and reused by WaitForSearchPlaceResult and later rows.
        /// </summary>
        private IPage page;

        /// <summary>
        /// Polls the suggestion panel for a row holding an IN.png image and returns true on the
        /// first hit. The do-while runs maxWait + 2 times, so Run's call with 15 and 567 polls 17
        /// times, about 9.6 s at most. Script errors are swallowed and counted as a miss.
        /// </summary>
        private async Task<bool> WaitForSearchPlaceResult(int maxWait, int delay)
        {
            var checkedCount = 0;
            do
            {
                try
                {
                    // The script returns one of two strings depending on whether the image exists;
                    // only the first means a match.
                    var res = await page.EvaluateExpressionAsync<string>("document.querySelector(\"[id='A0185:frm:adsnn_panel'] table img[src$=\\\"IN.png\\\"]\") ? 'https://sample.example' :'sample.example'");
                    if (res.Equals("https://sample.example"))
                    {
                        // The finally block still runs after this return, so a hit costs a 300 ms
                        // pause instead of the full delay.
                        delay = 300;
                        return true;
                    }

                }
                catch { }
                finally
                {
                    await Task.Delay(delay);
                }
            }
            while (checkedCount++ <= maxWait);
            return false;
        }

        /// <summary>
        /// Presses Backspace once per character of the text typed before, 50 ms apart. A
        /// 10-character place takes about 600 ms. Errors are ignored.
        /// </summary>
        private static async Task ClearLastSearchResult(IElementHandle inputEl, string lastSearchedPlace)
        {
            try
            {
                for (var i = 0; i < lastSearchedPlace.Length; i++)
                {
                    await inputEl.PressAsync("Backspace");
                    await Task.Delay(50);
                }
                await Task.Delay(100);
            }
            catch { }
        }

        /// <summary>
        /// Types the keyword one character at a time with a random 45–69 ms pause after each, since
        /// Next excludes 70.
        /// </summary>
        private static async Task TypingLikeAHuman(IElementHandle inputElm, string keyword)
        {
            foreach (var ch in keyword)
            {
                await inputElm.TypeAsync("" + ch);
                await Task.Delay(new Random().Next(45, 70));
            }
        }

        protected override async Task Run(string excelPath, int row, GOVDoc doc)
        {
            if (page == null)
                page = await AutoLogin();

            Logable.AppendLog("Mở dự thảo văn bản");
            await page.GoToAsync($"{Url}/group/doc/du-thao-van-ban?sample.example={DateTime.Now.Millisecond}");

            Logable.AppendLog("Điền tiêu đề...");
            var inputDocType = await page.QuerySelectorAsync("[name='A0185:frm:selLoaiVanBan_input']");
            // The 1.2 s wait before Enter lets the suggestion list load, so Enter accepts a
            // suggestion rather than raw text.
            await TypingLikeAHuman(inputDocType, doc.DocType);
            await Task.Delay(1200);
            await inputDocType.PressAsync("Enter");
            await Task.Delay(600);

            Logable.AppendLog("Nhập trích yếu...");
            var inputDescription = await page.QuerySelectorAsync("[name='A0185:frm:txtTrichYeu']");
            await TypingLikeAHuman(inputDescription, doc.Description);
            await Task.Delay(600);

            Logable.AppendLog("Chọn người ký: " + doc.Signer + "...");


            var inputSignName = await page.QuerySelectorAsync("[name='A0185:frm:acnkvb_input']");
            await TypingLikeAHuman(inputSignName, doc.Signer);
            await Task.Delay(1200);
            await inputSignName.PressAsync("Enter");
            await Task.Delay(600);

            // One input is reused for every place, so a failed search must be erased before the
            // next place is typed.
            var inputPlace = await page.QuerySelectorAsync("[name='A0185:frm:adsnn_input']");

            foreach (var place in doc.Places)
            {
                Logable.AppendLog("Tìm kiếm nơi nhận: " + place + "...");
                await TypingLikeAHuman(inputPlace, place);

                Logable.AppendLog("Chờ kết quả tìm kiếm");
                var found = await WaitForSearchPlaceResult(15, 567);

                if (!found)
                {
                    Logable.AppendLog("Không tìm thấy kết quả, thực hiện xóa");
                    await ClearLastSearchResult(inputPlace, place);
                    continue;
                }

                Logable.AppendLog("Tìm thấy kết quả chọn đầu tiên");
                // The img sits in a td inside a tr, so two parentElement steps reach the row, and
                // querySelector clicks the first matching row.
                await page.EvaluateExpressionAsync("document.querySelector('tr.ui-autocomplete-item td img[src$=\"IN.png\"]')?.parentElement?.parentElement?.click();");
                await Task.Delay(500);
            }

            if (doc.SelectedFiles.Length > 0)
            {
                // Extra wait grows with file count: 3 files give 2100 ms, so the pause below is
                // 3100 ms.
                var maxWait = doc.SelectedFiles.Length * 700;

                Logable.AppendLog($"Xử lý nhập file {doc.SelectedFiles.Length}");

                var buttonUploadFile = await page.QuerySelectorAsync("#fileupload");
                Logable.AppendLog($"Upload {doc.SelectedFiles.Length}");
                await buttonUploadFile.UploadFileAsync(doc.SelectedFiles);
                await Task.Delay(1000 + maxWait);
            }

            Logable.AppendLog("Bấm Lưu và nhập tiếp");
            var buttonSave = await page.QuerySelectorAsync("button[id='A0185:frm:btnSaveCont']");
            await buttonSave.ClickAsync();
            await Task.Delay(500);

            // The Excel row is updated only when an ID comes back: column 6 gets "Yes" and column
            // 7 the ID.
            var docId = await WaitForDocID(page);
            if (string.IsNullOrEmpty(docId))
            {
                Logable.AppendLog("Không lấy được ID tài liệu");
            }
            else
            {
                Logable.AppendLog("Cập nhật file Excel ID lấy được " + docId);
                await ExcelDocHandler.UpdateCell(Logable, excelPath, row, 6, "Yes");
                await ExcelDocHandler.UpdateCell(Logable, excelPath, row, 7, docId);
            }


        }
    }
}
