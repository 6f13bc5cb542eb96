/*
 * Enumerates two comparison modes, Binary and Text, with explicit values 0 and 1.
 */
namespace CyraVo.StringSplitter {
    public enum ComparisonMethod {
        Binary = 0,
        Text = 1
    }
}
