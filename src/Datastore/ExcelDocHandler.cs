/*
 * Reads document rows from the first worksheet of an Excel workbook into GOVDoc objects and writes
 * single cells back. LoadExcels validates each row as it reads it, checking that every listed
 * attachment exists and that the required fields are filled. It throws on the first bad row, so no
 * partial list is returned. UpdateCell opens, edits and saves the workbook on every call, so the
 * file must not be locked elsewhere.
 */
using ClosedXML.Excel;
using DocumentFormat.OpenXml.Math;
using QuasaRix.Model;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace QuasaRix.Datastore
{
    internal static class ExcelDocHandler
    {
        private const int MaxCol = 9;

        /// <summary>
        /// Row and column are 1-based worksheet coordinates, and the value is written as text.
        /// </summary>
        public static async Task UpdateCell(ILogable logable, string excelPath, int row, int column, string newValue)
        {
            await Task.Run(() =>
            {
                using (var workbook = new XLWorkbook(excelPath))
                {
                    var worksheet = workbook.Worksheet(1);
                    var cell = worksheet.Cell(row, column);
                    cell.Value = newValue;
                    workbook.Save();
                }
            });
        }

        /// <summary>
        /// True only if every path names an existing file; an empty string fails File.Exists, so a
        /// blank entry makes the row invalid.
        /// </summary>
        private static bool IsPathsExists(string[] paths)
        {
            foreach (var path in paths)
            {
                if (!File.Exists(path))
                {
                    return false;
                }
            }

            return true;
        }

        public static async Task<IList<GOVDoc>> LoadExcels(ILogable logable, string excelPath, int fromRow, int toRow)
        {
            return await Task.Run(() =>
            {
                logable.AppendLog("Bắt đầu đọc file " + excelPath);
                IList<GOVDoc> result = new List<GOVDoc>();
                using (XLWorkbook workbook = new XLWorkbook(excelPath))
                {
                    var sheet = workbook.Worksheet(1);

                    // i is a 0-based index into used rows, not a sheet row number, and toRow is
                    // inclusive: fromRow 1 and toRow 3 read used rows 1 to 3 and skip row 0.
                    for(int i = fromRow; i < sheet.RowsUsed().Count(); i++)
                    {
                        if(i > toRow)
                        {
                            break;
                        }

                        var row = sheet.RowsUsed().ElementAt(i);
                        var cells = row.Cells(1, MaxCol);

                        // Column E holds comma-separated attachment paths; an empty cell splits
                        // into one empty path, which IsPathsExists rejects.
                        var filePaths = cells.ElementAt(4).GetValue<string>().Trim().Split(',').Select(s => s.Trim()).ToArray();

                        if (!IsPathsExists(filePaths))
                        {
                            throw new Exception($"Đường dẫn file tại dòng {i} không chính xác, vui lòng kiểm tra lại lần nữa!");
                        }

                        var govDoc = new GOVDoc
                        {
                            Order = cells.ElementAt(0).GetValue<string>().Trim(),
                            DocType = cells.ElementAt(1).GetValue<string>().Trim(),
                            Description = cells.ElementAt(2).GetValue<string>().Trim(),
                            Signer = cells.ElementAt(3).GetValue<string>().Trim(),
                            SelectedFiles = filePaths,
                            IsImported = cells.ElementAt(5).GetValue<string>().Trim().Equals("Yes", StringComparison.OrdinalIgnoreCase),
                            DocId = cells.ElementAt(6).GetValue<string>().Trim(),
                            IsForwarded = cells.ElementAt(7).GetValue<string>().Trim().Equals("Yes", StringComparison.OrdinalIgnoreCase),
                            Places = cells.ElementAt(8).GetValue<string>().Trim().Split(',').Select(s => s.Trim()).ToArray(),
                        };

                        // DocType, Signer and Description must be non-empty, while Order, DocId
                        // and Places may be blank.
                        if(string.IsNullOrEmpty(govDoc.DocType) || string.IsNullOrEmpty(govDoc.Signer) || string.IsNullOrEmpty(govDoc.Description) || govDoc.SelectedFiles.Length == 0)
                        {
                            throw new Exception("Dữ liệu file Excel không đầy đủ");
                        }

                        result.Add(govDoc);
                        logable.AppendLog($"Dòng {i}: {govDoc}");
                    }
                }

                return result;
            });
        }
    }
}
