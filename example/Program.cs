using System;
using System.Diagnostics;
using System.Xml;

namespace Raldator.Example
{
    /// <summary>
    /// Plays the letter drop folder's part: hands one letter's PDF and its XML attachment to the
    /// processor. Usage: Example LETTER.pdf ATTACHMENT.xml; the PDF is replaced in place.
    /// </summary>
    public static class Program
    {
        public static void Main(String[] _astrArgs)
        {
            Trace.Listeners.Add(new ConsoleTraceListener());

            XmlDocument xd = new XmlDocument();
            xd.Load(_astrArgs[1]);

            int nFailed = FenveviaDropFolderDefaultXmlProcessor.Create(new FenveviaLetterInfo(_astrArgs[0])).OnPreSubmit(xd);

            Console.WriteLine("Failed steps: {0}", nFailed);
        }
    }
}
