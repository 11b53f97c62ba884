/*
 * Names four window caption-button actions as enum values numbered from zero.
 */
using System.Web.Script.Serialization;
using System.Windows.Forms;

namespace EdgePdf
{
    enum CaptionKind
    {
        /// <summary>
        /// Defaults make Minimize 0, Maximize 1, Restore 2 and Close 3.
        /// </summary>
        Minimize,
        Maximize,
        Restore,
        Close
    }
}
