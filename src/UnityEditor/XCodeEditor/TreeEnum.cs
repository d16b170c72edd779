/*
 * One enum of six members, implicitly numbered 0 through 5.
 */
using UnityEditor;

namespace UnityEditor.XCodeEditor
{
    public enum TreeEnum
    {
        ABSOLUTE,
        GROUP,
        BUILT_PRODUCTS_DIR,
        DEVELOPER_DIR,
        SDKROOT,
        SOURCE_ROOT
    }
}
