/*
 * Converts a spreadsheet to PDF by running the soffice command line and moving its output to the
 * target path, and reports failure as a message string. File_to_MemoryStream loads an entire file
 * into memory.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace ZENDARIX.Project.UtilsTwo
{
    public class ToPDF
    {
        /// <summary>
        /// 用 LibreOffice（soffice --headless --convert-to pdf）把 Excel 转为 PDF。
        /// 成功返回 "true"，否则返回失败原因，不抛异常。每次转换使用独立的 LibreOffice 配置目录，可同时转换。
        /// </summary>
        public static string XLSConvertToPDF_New(string xlsPath, string pdfPath)
        {
            // The temp folder holds both the profile and the output. The finally block removes it
            // on every path, including the early return for a missing file.
            var workDir = Path.Combine(Path.GetTempPath(), "topdf_" + Guid.NewGuid().ToString("N"));
            try
            {
                if (!File.Exists(xlsPath))
                {
                    return "文件不存在：" + xlsPath;
                }
                // soffice has to be found on PATH. If it cannot be started, Process.Start throws
                // and the catch returns the exception message.
                var startInfo = new ProcessStartInfo("soffice")
                {
                    RedirectStandardOutput = true,
                    RedirectStandardError = true
                };
                startInfo.ArgumentList.Add("-env:UserInstallation=file://" + Path.Combine(workDir, "profile"));
                startInfo.ArgumentList.Add("--headless");
                startInfo.ArgumentList.Add("--convert-to");
                startInfo.ArgumentList.Add("pdf");
                startInfo.ArgumentList.Add("--outdir");
                startInfo.ArgumentList.Add(workDir);
                startInfo.ArgumentList.Add(Path.GetFullPath(xlsPath));
                string output;
                using (var process = Process.Start(startInfo))
                {
                    // stderr is drained asynchronously while stdout is read to the end, so a full
                    // error pipe cannot stall the child while the parent waits on stdout.
                    var error = process.StandardError.ReadToEndAsync();
                    output = process.StandardOutput.ReadToEnd() + error.Result;
                    process.WaitForExit();
                }
                // soffice names its output after the input's base name, so report.xlsx becomes
                // report.pdf in workDir. The exit code is not checked: a missing output file is
                // what counts as failure, and the collected output is returned.
                var converted = Path.Combine(workDir, Path.GetFileNameWithoutExtension(xlsPath) + ".pdf");
                if (!File.Exists(converted))
                {
                    return "转换失败：" + output;
                }
                // Replaces any file already at pdfPath.
                File.Move(converted, pdfPath, true);
                return "true";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
            finally
            {
                if (Directory.Exists(workDir))
                {
                    Directory.Delete(workDir, true);
                }
            }
        }

        /// <summary>
        /// 读出文件内容（位置在开头），文件随即关闭
        /// </summary>
        public static MemoryStream File_to_MemoryStream(string path)
        {
            // A MemoryStream built from a byte array has a fixed capacity, so writing past its
            // length throws.
            return new MemoryStream(File.ReadAllBytes(path));
        }
    }
}
