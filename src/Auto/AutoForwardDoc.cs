/*
 * Forwards one existing document per spreadsheet row through the web interface of the account's
 * site. Run opens the site home, clicks through to the draft list and searches it by the row's
 * DocId. It then fails if the empty-table message appears, clicks the result's button and presses
 * F8. Only after an info message appears does it mark the row in the Excel file.
 */
using QuasaRix.Datastore;
using QuasaRix.Model;
using PuppeteerSharp;
using System;
using System.Threading.Tasks;

namespace QuasaRix.Auto
{
    internal class AutoForwardDoc(ILogable logable, QLVBAccount account) : AutoDoc(account, logable)
    {
        /// <summary>
        /// Null until the first Run, then kept for every later row handled by this instance.
        /// </summary>
        private IPage page;

        protected override async Task Run(string excelPath, int row, GOVDoc doc)
        {
            // Login happens on the first row that runs, and the page is reused for later rows.
            if (page == null)
                page = await AutoLogin();

            Logable.AppendLog("Về trang chủ");
            // The query value is the current millisecond (0–999), so the URL usually differs
            // between calls.
            await page.GoToAsync($"{Url}/group/doc/xlvb?sample.example={DateTime.Now.Millisecond}");

            var buttonTextVanBanDi = await page.QuerySelectorAsync("span[title='Văn bản đi']");
            if (buttonTextVanBanDi == null)
                throw new Exception("Không tải được nút văn bản đi");

            Logable.AppendLog("Bấm văn bản đi");
            await buttonTextVanBanDi.ClickAsync();

            // The fixed pause gives the menu time to open before polling for the next button
            // starts.
            await Task.Delay(800);

            Logable.AppendLog("Chờ nút dự thảo văn bản");
            var buttonDuThaoVb = await WaitForAnySelectors(page, 12, 990, ["span[title='Dự thảo VB']"]);

            if (buttonTextVanBanDi == null || buttonDuThaoVb.Value == null)
                throw new Exception("Không tải được Dự Thảo VB");

            await Task.Delay(100);
            // The click goes through page script and the optional chaining, so a missing span here
            // does nothing instead of throwing.
            await page.EvaluateExpressionAsync("document.querySelector(\"span[title='Dự thảo VB']\")?.click()");
            await Task.Delay(2100);

            Logable.AppendLog("Bấm tìm kiếm");

            // The 2.1 s pause before this lookup is the only wait for the search box, which is
            // used without a null check.
            var inputSearch = await page.QuerySelectorAsync("[id='A7856:frm:txtSearch']");
            await inputSearch.ClickAsync();

            Logable.AppendLog("Điền từ khóa " + doc.DocId);
            await inputSearch.TypeAsync(doc.DocId);
            await inputSearch.PressAsync("Enter");

            Logable.AppendLog("Chờ tải nội dung văn bản chi tiết...");

            // Two outcomes are polled at once: the result button, or the datatable's empty message
            // when the search found nothing.
            var forwardButtonWaitRes = await WaitForAnySelectors(page, maxTry: 20, selectors: [
                "[name='A4521:frm:tvAll:j_idt9:1:j_idt10']",
                "[id='A7856:frm:dt_data'] .ui-datatable-empty-message",
            ]) ;

            // Key holds whichever selector matched, so comparing it to the empty-message selector
            // tells a missing ID apart from a found one.
            if (forwardButtonWaitRes.Key.Equals("[id='A7856:frm:dt_data'] .ui-datatable-empty-message"))
                throw new Exception("ID " + doc.DocId + " không tồn tại");

            Logable.AppendLog("Bấm Chuyển Tiếp");
            await page.EvaluateExpressionAsync("document.querySelector(\"[name='A4521:frm:tvAll:j_idt9:1:j_idt10']\")?.click();");



            Logable.AppendLog("Chờ cửa sổ chuyển tiếp F8");
            // The forward window gets a fixed 4.5 s to open; F8 then goes to whatever element has
            // focus.
            await Task.Delay(4500);
            Logable.AppendLog("Bấm F8");
            await page.Keyboard.PressAsync("F8");

            Logable.AppendLog("Chờ kết quả chuyển F8");
            var forwardResult = await WaitForAnySelectors(page, maxTry: 15, selectors: [
                ".ui-messages-info-summary",
            ]);
            // A null Value means the info summary never showed within the tries, and the row is
            // left unmarked.
            if (forwardResult.Value == null)
                throw new Exception("Chuyển tiếp ID " + doc.DocId + " không thành công");

            Logable.AppendLog("Cập nhật Excel");
            // Column 8 is written only once the info message has appeared.
            await ExcelDocHandler.UpdateCell(Logable, excelPath, row, 8, "Yes");
            Logable.AppendLog("Chuyển thành công");

        }
    }
}
