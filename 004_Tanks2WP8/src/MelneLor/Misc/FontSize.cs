/*
 * Three size choices in order Large, Medium, Small; Large is the default value.
 */
namespace MelneLor.Misc
{
    public enum FontSize
    {
        Large,
        Medium,
        Small
    }
}
