/*
 * Enumerations that the report generator reads to style rows and to choose how each cell value is
 * formatted and written.
 */
using System;

namespace Ixtevo.Objectif.Components.DocumentComposerComponent.DocumentComposer.Report
{
    public enum ReportRowWeight
    {
        Normal = 0,
        Bold,
        Underlined,
        Italic
    }

    /// <summary>
    /// Explicit values keep every member distinct: Text through ProductlineWeblink take 0 to 13,
    /// then Time 14, Date 15 and Generic 16.
    /// </summary>
    public enum ReportCellDataType
    {
        Generic = 16,
        Time = 14,
        Date = 15,
        Text = 0,
        Bool = 0x01,
        DateTime = 0x02,
        Double = 0x03,
        Number = 0x04,
        Currency = 0x05,
        Object = 0x06,
        Icon = 0x07,
        Bitmap = 0x08,        
        IconWithText = 0x09,
        NumberWithUnit = 0x0A,
        CenteredText = 0x0B,  
        Link = 0x0C,
        ProductlineWeblink = 0x0D
    }
    public enum ReportCellStyleFormat
    {
        General = 0,
        Date,
        Time,
        DateTime,
        Currency,
        Text
    }
}
