/*
 * Holds an output format, page size and four margins as strings and renders them into a DeviceInfo
 * XML fragment. The fragment is rebuilt from the current property values on each read of xmlParam.
 */
namespace CyraVo
{
    public class devInfoParam
    {
        public string OutputFormat { get; set; } = "";
        public string PageHeight { get; set; } = "";
        public string PageWidth { get; set; } = "";
        public string MarginLeft { get; set; } = "";
        public string MarginRight { get; set; } = "";
        public string MarginTop { get; set; } = "";
        public string MarginBottom { get; set; } = "";

        /// <summary>
        /// Leaves every property as an empty string, so xmlParam then yields each element with
        /// empty content.
        /// </summary>
        public devInfoParam()
        {
        }

        /// <summary>
        /// Arguments take height before width, while the XML lists width first.
        /// </summary>
        public devInfoParam(string _OutputFormat, string _PageHeight, string _PageWidth, string _MarginLeft, string _MarginRight, string _MarginTop, string _MarginBottom)
        {
            OutputFormat = _OutputFormat;
            PageHeight = _PageHeight;
            PageWidth = _PageWidth;
            MarginLeft = _MarginLeft;
            MarginRight = _MarginRight;
            MarginTop = _MarginTop;
            MarginBottom = _MarginBottom;
        }

        public string xmlParam
        {
            get
            {
                // Element order is fixed regardless of property order, and each value is inserted
                // as given.
                return $"<DeviceInfo>" +
                    $"<OutputFormat>{OutputFormat}</OutputFormat>" +
                    $"<PageWidth>{PageWidth}</PageWidth>" +
                    $"<PageHeight>{PageHeight}</PageHeight>" +
                    $"<MarginTop>{MarginTop}</MarginTop>" +
                    $"<MarginLeft>{MarginLeft}</MarginLeft>" +
                    $"<MarginRight>{MarginRight}</MarginRight>" +
                    $"<MarginBottom>{MarginBottom}</MarginBottom>" +
                    $"</DeviceInfo>";
            }
        }
    }
}
