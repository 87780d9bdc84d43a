// Stand-in for ExtendedGrid's ExcelTableStyle (not available here): the table style the program names for an Excel export.
namespace ExtendedGrid.Classes
{
    public enum ExcelTableStyle
    {
        Light1
    }
}
