/*
 * Sends a signed XML request to Yandex.Money's merchant service and reads the signed answer,
 * working through files under repositoryPath and an external openssl executable. MakePost writes
 * the request XML to inFile and has openssl sign it into inFile.p7. It posts that PEM text to the
 * configured URL plus the operation name and stores the reply as outFile.p7. It then has openssl
 * verify the reply, write the inner XML to outFile, and maps that XML's attributes into
 * ReturnPaymentResponse. Any failure along the way is caught and turned into a null result, with
 * the message in the error argument.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Web.Configuration;
using System.Xml.Linq;
using Renrilix.Models.YaMoney;
using Renrilix.Partners.Common;

namespace Renrilix.Repositories.YaMoney
{
    /// <summary>
    /// Attributes of the answer's root element. error is 0 when the answer has none, and xml holds
    /// the verified answer on one line.
    /// </summary>
    public class ReturnPaymentResponse
    {
        public long clientOrderId { get; set; }
        public int status { get; set; }
        public int error { get; set; }
        public string techMessage { get; set; }
        public DateTime? processedDT { get; set; }
        public string xml { get; set; }
    }

    /// <summary>
    /// Yandex.Money's merchant web service (the "yamoney.url" or "yamoney.testUrl" setting): each
    /// request is XML signed as PKCS#7 with openssl, and so is each answer.
    /// </summary>
    public class RequestMaker
    {
        private readonly IYandexMoneyService _service;
        private readonly string _url;

        public RequestMaker(IYandexMoneyService service, bool isTest)
        {
            _service = service;
            // The operation name is appended directly to this setting, so the setting must end
            // where the operation goes, such as with a trailing slash.
            _url = WebConfigurationManager.AppSettings[isTest ? "yamoney.testUrl" : "yamoney.url"];
        }

        /// <summary>
        /// operation names both the root element (returnPayment gives returnPaymentRequest) and the
        /// URL suffix. The files are overwritten on each call, so calls sharing repositoryPath and
        /// file names must not overlap.
        /// </summary>
        public ReturnPaymentResponse MakePost(string operation, YaReturnPaymentRequest request, string certPath, string openSslExe, string keyPath,
            string inFile, string outFile, string user, string repositoryPath, ref string error)
        {
            try
            {
                Directory.CreateDirectory(repositoryPath);
                var inPath = Path.Combine(repositoryPath, inFile);
                var outPath = Path.Combine(repositoryPath, outFile);
                // The K specifier writes the offset for a local time (+03:00), Z for UTC and
                // nothing for an unspecified kind; an amount of 100m becomes 100.00. A null shopId
                // or cause becomes an empty attribute, because XAttribute rejects a null value.
                var xml = new XDocument(new XDeclaration("1.0", "UTF-8", null), new XElement(operation + "Request",
                    new XAttribute("clientOrderId", request.clientOrderId),
                    new XAttribute("requestDT", request.requestDT.ToString("yyyy-MM-ddTHH:mm:ss.fffK")),
                    new XAttribute("invoiceId", request.invoiceId),
                    new XAttribute("shopId", request.shopId ?? ""),
                    new XAttribute("amount", request.amount.ToString("0.00", CultureInfo.InvariantCulture)),
                    new XAttribute("currency", request.currency),
                    new XAttribute("cause", request.cause ?? "")));
                // ToString leaves the declaration out, so it is prepended here. WriteAllText
                // writes UTF-8 without a byte order mark, which matches the declared encoding.
                File.WriteAllText(inPath, xml.Declaration + xml.ToString(SaveOptions.DisableFormatting));
                // -nodetach embeds the XML inside the signature and -binary keeps its bytes
                // unchanged, so exactly the file's bytes are signed. PEM output is text that can
                // be read back and posted.
                OpenSsl(openSslExe, $"smime -sign -nodetach -binary -signer \"{certPath}\" -inkey \"{keyPath}\" -outform PEM -in \"{inPath}\" -out \"{inPath}.p7\"");

                var answer = GatewayHttp.Send("POST", _url + operation, body: File.ReadAllText(inPath + ".p7"), contentType: "application/pkcs7-mime");
                File.WriteAllText(outPath + ".p7", answer);
                // -noverify skips checking the signer's certificate chain, but the signature
                // itself is still checked. A failed check makes openssl exit with a nonzero code,
                // which throws in OpenSsl.
                OpenSsl(openSslExe, $"smime -verify -noverify -binary -inform PEM -in \"{outPath}.p7\" -out \"{outPath}\"");

                // A missing clientOrderId or status makes its cast throw, which ends in the catch
                // below. A missing error or processedDT gives 0 or null instead.
                var response = XElement.Load(outPath);
                return new ReturnPaymentResponse
                {
                    clientOrderId = (long)response.Attribute("clientOrderId"),
                    status = (int)response.Attribute("status"),
                    error = (int?)response.Attribute("error") ?? 0,
                    techMessage = (string)response.Attribute("techMessage"),
                    processedDT = (DateTime?)response.Attribute("processedDT"),
                    xml = response.ToString(SaveOptions.DisableFormatting)
                };
            }
            catch (Exception ex)
            {
                // File, openssl, HTTP and XML errors all land here, so a null result means there
                // is no usable answer and error says why.
                error = $"{operation}: {ex.Message}";
                return null;
            }
        }

        private static void OpenSsl(string openSslExe, string arguments)
        {
            // UseShellExecute must be false for stderr to be redirected; stdout is not redirected.
            var info = new ProcessStartInfo(openSslExe, arguments) { UseShellExecute = false, RedirectStandardError = true };
            using (var process = Process.Start(info))
            {
                // stderr is read to the end before waiting, so a process that fills the error pipe
                // cannot block while this waits for it to exit.
                var stderr = process.StandardError.ReadToEnd();
                process.WaitForExit();
                // Only exit code 0 counts as success. The message keeps the subcommand, such as
                // smime, and openssl's trimmed error text.
                if (process.ExitCode != 0)
                    throw new InvalidOperationException($"openssl {arguments.Split(' ')[0]}: {stderr.Trim()}");
            }
        }
    }
}
