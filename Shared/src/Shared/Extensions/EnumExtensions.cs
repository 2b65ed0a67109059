/*
 * Converts enums to and from their member names. It also reads a label from a DisplayText
 * attribute on an enum member, falling back to the member name when there is none.
 */
using System.Reflection;

namespace Shared.Extensions;
public static class EnumExtensions
{
    public static string convertToString(this Enum eff)
    {
        return Enum.GetName(eff.GetType(), eff);
    }

    public static T convertToEnum<T>(this string enumValue)
    {
        // Enum.Parse is case-sensitive here. It throws on null, on a name that is not defined, or
        // when T is not an enum type.
        return (T)Enum.Parse(typeof(T), enumValue);
    }

    public static string ToDescription(this Enum en)
    {
        Type type = en.GetType();
        MemberInfo[] memInfo = type.GetMember(en.ToString());
        if (memInfo != null && memInfo.Length > 0)
        {
            object[] attrs = memInfo[0].GetCustomAttributes(typeof(DisplayText), false);
            if (attrs != null && attrs.Length > 0)
            {
                return ((DisplayText)attrs[0]).Text;
            }
        }
        return en.ToString();
    }
}

public class DisplayText : Attribute
{
    public DisplayText(string Text)
    {
        this.Text = Text;
    }
    public string Text { get; set; }
}
