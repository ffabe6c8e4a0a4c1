// Stand-in for MAUI's run-time XAML loader: builds the elements of the MAUI namespace and of clr-namespace
// xmlns, sets x:Name fields, joins event attributes to the page's handlers, sets string properties,
// {Binding Path}, {Binding .} and {DataTemplate type}, content and children, and DataTemplate properties.
// Colours, sizes, attached properties (Grid.Row), styles and resources are the renderer's and are skipped.
using System.Collections;
using System.Reflection;
using System.Xml.Linq;

namespace Microsoft.Maui.Controls.Xaml;

public static class Extensions
{
    const string Maui = "http://schemas.microsoft.com/dotnet/2021/maui";
    const string X = "http://schemas.microsoft.com/winfx/2009/xaml";
    const BindingFlags Medlem = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

    public static TXaml LoadFromXaml<TXaml>(this TXaml view, string xaml)
    {
        Fyll(view, XElement.Parse(xaml), view);
        return view;
    }

    static object Lag(XElement element, object rot)
    {
        var type = FinnType(element.Name.Namespace, element.Name.LocalName, rot);
        // A tag whose type cannot be found gives null here, and the caller then skips that
        // element; MAUI's own loader throws a XamlParseException instead.
        if (type == null)
            return null;
        var objekt = Activator.CreateInstance(type);
        Fyll(objekt, element, rot);
        return objekt;
    }

    static Type FinnType(XNamespace ns, string navn, object rot)
    {
        if (ns.NamespaceName == Maui)
            return typeof(Element).Assembly.GetType("Microsoft.Maui.Controls." + navn);
        var deler = ns.NamespaceName.Replace("clr-namespace:", "").Split(";assembly=");
        return deler.Length > 1 ? Type.GetType($"{deler[0]}.{navn}, {deler[1]}") : rot.GetType().Assembly.GetType($"{deler[0]}.{navn}");
    }

    static void Fyll(object objekt, XElement element, object rot)
    {
        var type = objekt.GetType();
        foreach (var attributt in element.Attributes())
        {
            var navn = attributt.Name.LocalName;
            var verdi = attributt.Value;
            if (attributt.Name == XName.Get("Name", X))
            {
                rot.GetType().GetField(verdi, Medlem)?.SetValue(rot, objekt);
                if (objekt is Element navngitt)
                    navngitt.StyleId = verdi;
            }
            else if (attributt.IsNamespaceDeclaration || attributt.Name.Namespace != XNamespace.None || navn.Contains('.'))
                continue;
            else if (type.GetEvent(navn) is { } hendelse)
                hendelse.AddEventHandler(objekt, Delegate.CreateDelegate(hendelse.EventHandlerType, rot, rot.GetType().GetMethod(verdi, Medlem)));
            else if (type.GetProperty(navn) is { } egenskap)
            {
                if (verdi.StartsWith("{Binding"))
                    ((BindableObject)objekt).Bindings[egenskap] = verdi[8..].Trim(' ', '}');
                else if (verdi.StartsWith("{DataTemplate"))
                {
                    var typeNavn = verdi[13..].Trim(' ', '}').Split(':');
                    egenskap.SetValue(objekt, new DataTemplate(FinnType(element.GetNamespaceOfPrefix(typeNavn[0]), typeNavn[1], rot)));
                }
                else if (egenskap.PropertyType == typeof(string))
                    egenskap.SetValue(objekt, verdi);
            }
        }

        foreach (var barn in element.Elements())
        {
            var navn = barn.Name.LocalName;
            if (navn.Contains('.'))
            {
                if (type.GetProperty(navn[(navn.IndexOf('.') + 1)..]) is { } egenskap && egenskap.PropertyType == typeof(DataTemplate))
                    egenskap.SetValue(objekt, new DataTemplate(() => Lag(barn.Elements().First().Elements().First(), rot)));
                continue;
            }
            if (Lag(barn, rot) is not { } barnObjekt)
                continue;
            var innhold = type.GetProperty("Content") ?? type.GetProperty("Children") ?? type.GetProperty("Items");
            if (innhold.GetValue(objekt) is IList liste)
                liste.Add(barnObjekt);
            else
                innhold.SetValue(objekt, barnObjekt);
        }
    }
}
