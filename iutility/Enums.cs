/*
 * Enums for open mode, drawing kind and CAD host; the host members match ParentModuleName's
 * strings.
 */
namespace iutility
{
    public enum OpenMode
    {
        ForRead,
        ForWrite
    }

    public enum DrawingType
    {
        Tele,
        TeleReg,
        UnKnown
    }
}

namespace iutility.CADBL
{
    public enum CADApplicationType
    {
        acad,
        icad,
        bcad
    }
}
