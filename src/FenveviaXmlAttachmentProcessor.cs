using System;
using System.Xml;

namespace Raldator
{
    /// <summary>
    /// The base of the processors that a letter drop folder hands a letter's XML attachment to.
    /// </summary>
    public abstract class FenveviaXmlAttachmentProcessor
    {
        protected FenveviaLetterInfo m_Parent;

        protected FenveviaXmlAttachmentProcessor(FenveviaLetterInfo _liParent)
        {
            m_Parent = _liParent;
        }

        //Return:
        // 0 - Successful
        // n - Number of failed operations
        public abstract int OnPreSubmit(XmlNode _xAttachment);
    }
}
