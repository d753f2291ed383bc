/*
 * Turns a merchant receipt text into a printable Document whose markup is a "doc" element holding
 * one "left" element per receipt line. Every line is trimmed, and lines of 40 or more characters
 * also have whitespace runs collapsed. Empty input, or any exception while building, yields an
 * empty Document.
 */
namespace Resto.Front.Api.Worldline.Helper
{
    using System;
    using System.Xml.Linq;
    using Resto.Front.Api.Data.Print;
    using Extensions;
    using Interfaces;
    using System.Linq;
    using System.Text.RegularExpressions;

    internal class DocumentGenerator : IDocumentGenerator
    {
        private readonly ILog _log;
        /// <summary>
        /// Lines shorter than this are only trimmed; longer ones also get inner whitespace
        /// collapsed.
        /// </summary>
        private const int _maximumLengthOnCheck = 40;

        public DocumentGenerator(IPluginContextWrapper pluginContext)
        {
            _log = pluginContext.Log;
        }

        public Document GetDocument(string merchantReceipt)
        {
            _log.StartMethod();

            if (string.IsNullOrEmpty(merchantReceipt))
            {
                _log.FinishMethod("merchantReceipt IsNullOrEmpty");
                return new Document();
            }
            try
            {
                // Splitting only on '\n' leaves a trailing '\r' from CRLF text, which the trim
                // removes.
                var strings = merchantReceipt.Split('\n').Select(CleanSpacesIfLong).ToArray();
                var document = new Document();

                XElement root = new XElement("doc");
                foreach (var item in strings)
                {
                    root.Add(new XElement("left", item));
                }

                document.Markup = root;

                _log.FinishMethod("document", document);
                return document;
            }
            catch (Exception e)
            {
                _log.DebugError(e);
                return new Document();
            }
        }

        private string CleanSpacesIfLong(string input)
        {
            if (input.Length < _maximumLengthOnCheck)
            {
                return input.Trim();
            }
            // Example: a 45-character line "TOTAL      12.00" becomes "TOTAL 12.00".
            return Regex.Replace(input, @"\s+", " ").Trim();
        }

    }
}
