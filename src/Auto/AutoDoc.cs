/*
 * Drives a Chrome-style browser over the DevTools protocol to log in to a document-management web
 * app and process a list of spreadsheet rows one at a time. SetupBrowser must run first: it
 * launches the browser and stores the connection in Browser, which GetFirstPage, AutoLogin and
 * CloseBrowser rely on. Start walks the documents, checking the shared Pause flag between rows,
 * and hands each one with its spreadsheet row number to the subclass's Run, then closes the
 * browser. The WaitFor helpers poll the page with fixed retry counts and delays, swallow errors
 * and return an empty or default result instead of throwing.
 */
using QuasaRix.Model;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using PuppeteerSharp;
using PuppeteerSharp.Input;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using WebSocketSharp;

namespace QuasaRix.Auto
{
    /// <summary>
    /// Subclasses implement Run for one document; the base class owns the browser connection,
    /// login, pausing and page polling.
    /// </summary>
    internal abstract class AutoDoc
    {
        protected string Url = Environment.GetEnvironmentVariable("QLVB_URL") ?? "http://qlvb.agency.example";
        protected WebSocket? WebSocketClient;
        /// <summary>
        /// Start reads this before each row; while it is true, Start idles in 700 ms steps without
        /// advancing.
        /// </summary>
        protected bool Pause { get; set; }
        protected long requestId;

        public event EventHandler<bool>? OnPauseStateChanged;

        protected ILogable Logable;
        protected IBrowser? Browser;
        protected readonly QLVBAccount Account;
        private int PauseId = 0;

        public AutoDoc(QLVBAccount account, ILogable logable)
        {
            this.Account = account;
            this.Logable = logable;
        }

        /// <summary>
        /// Returns the browser's first open tab and needs Browser to be set by SetupBrowser; First
        /// throws InvalidOperationException if no tab is open, and the launch opens about:blank so
        /// one exists at start.
        /// </summary>
        public async Task<IPage> GetFirstPage()
        {
            var pages = await this.Browser.PagesAsync();
            return pages.First();
        }

        /// <summary>
        /// Set Pause or Resume
        /// </summary>
        /// <param name="pause"></param>
        public void SetPause(bool pause)
        {
            if (Pause)
            {
                PauseId = DateTime.Now.Millisecond;
            }
            // Pausing takes effect only at the next row boundary, because Start checks Pause
            // before each row and never during Run.
            Pause = pause;
            OnPauseStateChanged?.Invoke(this, pause);
        }

        /// <summary>
        /// Handles one document; row is the 1-based spreadsheet row computed by Start, so with
        /// fromRow 1 the first document gets row 2.
        /// </summary>
        protected abstract Task Run(string excelPath, int row, GOVDoc doc);

        public async Task SetupBrowser()
        {
            // The profile folder is fixed under the temp path, so cookies and sessions persist
            // between runs.
            var profile = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "QuasaRix-browser");
            // Starts the executable named by QLVB_BROWSER, or chrome, with DevTools on port 6868;
            // QLVB_BROWSER_ARGS is appended verbatim.
            System.Diagnostics.Process.Start(Environment.GetEnvironmentVariable("QLVB_BROWSER") ?? "chrome",
                $"--remote-debugging-port=6868 --user-data-dir=\"{profile}\" {Environment.GetEnvironmentVariable("QLVB_BROWSER_ARGS")} about:blank");
            // Attaches to the instance just launched on the same port; a null DefaultViewport
            // keeps the window's own size.
            var browserOptions = new ConnectOptions()
            {
                BrowserURL = "http://127.0.0.1:6868",
                DefaultViewport = null
            };
            // The debugging port takes time to open, so the filter lets tries 0 to 29 fail with
            // 500 ms pauses and the failure on try 30 propagates: 31 attempts over roughly 15
            // seconds.
            for (var tried = 0; ; tried++)
            {
                try
                {
                    this.Browser = await PuppeteerSharp.Puppeteer.ConnectAsync(browserOptions);
                    return;
                }
                catch when (tried < 30)
                {
                    await Task.Delay(500);
                }
            }
        }

        /// <summary>
        /// Skips a missing or already closed browser, and swallows errors so a failed close does
        /// not surface from Start.
        /// </summary>
        public async Task CloseBrowser()
        {
            try
            {
                if (this.Browser != null && !this.Browser.IsClosed)
                {
                    await this.Browser.CloseAsync();
                }

            }
            catch
            {

            }
        }
        /// <summary>
        /// docs[i] corresponds to used spreadsheet row fromRow + i and is reported as 1-based row
        /// fromRow + i + 1. An exception from one row is logged and the loop moves on, so one
        /// failing row does not stop the batch.
        /// </summary>
        public async Task Start(string excelPath, IList<GOVDoc> docs, int fromRow = 1)
        {
            var i = 0;
            while (true)
            {
                if (Pause)
                {
                    await Task.Delay(700);
                    continue;
                }
                try
                {
                    Logable.AppendLog($"Thao tác dòng {fromRow + i + 1}");

                    var doc = docs[i];
                    await Run(excelPath, fromRow + i + 1, doc);
                }
                catch (Exception ex)
                {
                    Logable.AppendLog(ex.Message);
                }
                finally
                {
                    Logable.AppendLog($"Kết thúc thao tác dòng {fromRow + i + 1}");
                }

                // The post-increment compares the old index: with 3 documents, indexes 0, 1 and 2
                // run and 2 >= 2 stops. For an empty list, docs[0] throws, the catch logs it, and
                // 0 >= -1 ends the loop.
                if(i++ >= docs.Count - 1)
                {
                    break;
                }
            }

            await Task.Delay(2000);

            await CloseBrowser();
        }

        /// <summary>
        /// Tries the selectors in the given order and returns the first that matches, making maxTry
        /// + 1 rounds with delayMs after each; the finally also delays a successful return.
        /// AutoLogin's 60 and 800 allow 61 rounds, about 49 seconds. If nothing matches, the key is
        /// empty and the element null, which callers must check. A selector that throws is skipped
        /// without ending the round.
        /// </summary>
        protected async Task<KeyValuePair<string, IElementHandle>> WaitForAnySelectors(IPage page, int maxTry = 1, int delayMs = 1000, params string[] selectors)
        {
            for (var tried = 0; tried <= maxTry; tried++)
            {
                try
                {
                    foreach (var selector in selectors)
                    {
                        try
                        {
                            var element = await page.QuerySelectorAsync(selector);
                            if (element != null)
                            {
                                return new KeyValuePair<string, IElementHandle>(selector, element);
                            }
                        }
                        catch
                        {

                        }
                    }
                }
                finally
                {
                    await Task.Delay(delayMs);
                }
            }

            return new KeyValuePair<string, IElementHandle>(string.Empty, null);
        }

        /// <summary>
        /// Evaluates the JavaScript up to maxTry + 1 times and returns the first non-null result,
        /// swallowing evaluation errors. For a non-nullable T, any successful evaluation counts. If
        /// every round fails, the result is default(T).
        /// </summary>
        protected async Task<T> WaitForExpression<T>(IPage page, string expression, int maxTry = 1, int delayMs = 1000)
        {
            for (var tried = 0; tried <= maxTry; tried++)
            {
                try
                {
                    var element = await page.EvaluateExpressionAsync<T>(expression);
                    if (element != null)
                    {
                        return element;
                    }
                }
                catch
                {

                }
                finally
                {
                    await Task.Delay(delayMs);
                }
            }
            return default;
        }

        /// <summary>
        /// Polls the document ID label 61 times at 668 ms, about 41 seconds. Text shorter than 6
        /// characters counts as not yet loaded. On success the ID is logged and returned; otherwise
        /// the result is an empty string.
        /// </summary>
        protected async Task<string> WaitForDocID(IPage page)
        {
            for (var tried = 0; tried <= 60; tried++)
            {
                try
                {

                    var res = await page.QuerySelectorAsync("[id='A0185:frm:ptbdt'] span label:last-child");
                    if (res != null)
                    {
                        var id = await res.EvaluateFunctionAsync<string>("el => el.textContent.trim()", res);

                        if (!string.IsNullOrEmpty(id) && id.Length >= 6)
                        {
                            this.Logable.AppendLog("ID = " + id);
                            return id;
                        }
                    }

                }
                catch
                {

                }
                finally { await Task.Delay(668); }

            }

            return string.Empty;
        }

        /// <summary>
        /// Returns only when the result equals value through T's Equals, which for T as string is
        /// an ordinal comparison; otherwise the result is default(T).
        /// </summary>
        protected async Task<T> WaitForExpressionValue<T>(IPage page, string expression, string value, int maxTry = 1, int delayMs = 1000)
        {
            for (var tried = 0; tried <= maxTry; tried++)
            {
                try
                {
                    var element = await page.EvaluateExpressionAsync<T>(expression);
                    if (element != null && element.Equals(value))
                    {
                        return element;
                    }
                }
                catch
                {

                }
                finally
                {
                    await Task.Delay(delayMs);
                }
            }

            return default;
        }

        /// <summary>
        /// The page is returned in both cases: if .user-fullname appears first, the session is
        /// already signed in and nothing is typed or clicked.
        /// </summary>
        protected async Task<IPage> AutoLogin()
        {
            var page = await this.GetFirstPage();
            await page.SetViewportAsync(new ViewPortOptions
            {
                Width = 1800,
                Height = 900,
            });

            Logable.AppendLog("Mở trang QLVB");
            // Streaming is set up before navigation, and StreamScreen itself blocks about 8
            // seconds before the app is opened.
            await this.StreamScreen(page);
            await page.GoToAsync(this.Url);
            await page.DeleteCookieAsync();
            await page.ReloadAsync();


            Logable.AppendLog("Chờ trang đăng nhập tải");
            // Whichever element appears first, the login field or the signed-in user's name, shows
            // the page's state.
            var firstElement = await WaitForAnySelectors(page, 60, 800, "#_58_login", ".user-fullname");

            if (firstElement.Key.Equals("#_58_login") && firstElement.Value != null)
            {

                if (Url.StartsWith("http://"))
                {
                    var inputUsername = firstElement.Value;
                    Logable.AppendLog("Đang điền tên đăng nhập");
                    await inputUsername.TypeAsync(Account.Username);
                    Logable.AppendLog("Đang điền mật khẩu");
                    // Find the input fields for username and password and enter the login credentials
                    var inputPassword = await page.QuerySelectorAsync("#_58_password");
                    await inputPassword.TypeAsync(Account.Password);
                }

                Logable.AppendLog("Bấm đăng nhập");
                var buttonLogin = await page.QuerySelectorAsync("input[type=submit]");
                await buttonLogin.ClickAsync();

                // Login success is detected by the user-name element, with a 55 second limit.
                var waitUsername = await page.WaitForSelectorAsync(".user-fullname", new WaitForSelectorOptions { Timeout = 55000 });
                if (waitUsername != null)
                {
                    Logable.AppendLog("Đăng nhập thành công");
                }

            }
            return page;
        }

        protected async Task StreamScreen(IPage page)
        {
            try
            {
                // Opens a separate DevTools session on this tab to receive JPEG frames at quality
                // 80.
                var cdpClient = await page.Target.CreateCDPSessionAsync();
                await cdpClient.SendAsync("Page.enable");
                // Start receiving frame updates
                await cdpClient.SendAsync("Page.startScreencast", new
                {
                    format = "jpeg",       // Frame format (png or jpeg)
                    quality = 80,          // Image quality for JPEG (0-100)
                    everyNthFrame = 1      // Send every nth frame (1 = all frames)
                });

                // Listen for screencast frames
                cdpClient.MessageReceived += async (o, e) =>
                {
                    // Each frame is decoded from base64 and handed to Logable in a MemoryStream
                    // that is disposed right after the call, so the consumer must read it before
                    // returning; errors in one frame are dropped silently.
                    try
                    {
                        if (e.MessageID.Equals("Page.screencastFrame"))
                        {
                            var message = JsonConvert.DeserializeObject<ScreenCastFrameMessage>(e.MessageData.GetRawText());

                            // Acknowledge the frame so it continues streaming
                            await cdpClient.SendAsync("Page.screencastFrameAck", new { sessionId = message.SessionId });

                            // Decode and process the frame (e.g., save it or display it)
                            var imageBytes = Convert.FromBase64String(message.Data);
                            using (var memoryStream = new System.IO.MemoryStream(imageBytes))
                            {
                                Logable.StreamBrowserPageScr(memoryStream);
                            }
                        }
                    }
                    catch
                    {
                    }
                };

                // Navigate to a page
                await cdpClient.SendAsync("Page.navigate", new
                {
                    url = "https://promo.vendor.example/"
                });

                // Blocks the caller for 8 seconds; any error in this setup is swallowed, so
                // AutoLogin carries on without streaming.
                await Task.Delay(8000);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Parameters of a Page.screencastFrame event: Data is the base64 image and SessionId the
        /// number sent back in the acknowledgement.
        /// </summary>
        private class ScreenCastFrameMessage
        {
            [JsonProperty("data")]
            public string Data { get; set; }

            [JsonProperty("sessionId")]
            public int SessionId { get; set; }
        }
    }
}
