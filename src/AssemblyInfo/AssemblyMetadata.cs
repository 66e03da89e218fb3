using System.Runtime.CompilerServices;
namespace AssemblyInfo
{
    public static class AssemblyMetadata
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetEntryAssemblyFileName()
        {
            // Keeps only the last path segment, so a location of /app/Tool.dll gives Tool.dll. If
            // the runtime has no entry assembly, GetEntryAssembly returns null and reading
            // Location throws NullReferenceException.
            string r = (string)GetFileNameOf(GetAssemblyLocation(GetEntryAssemblyObject()));
            return r;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetLogFolder()
        {
            // The folder of the entry assembly, the one the program runs from.
            string r = (string)GetDirectoryOf(GetAssemblyLocation(GetEntryAssemblyObject()));
            return r;
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetProductName()
        {
            // Each public method fetches the entry assembly and its attribute array itself;
            // nothing is cached, so every call repeats the reflection work.
            System.Reflection.Assembly assembly = (System.Reflection.Assembly)GetEntryAssemblyObject();
            object[] attributes = (object[])GetAssemblyAttributes(assembly, true);
            string product = (string)SearchProductAttribute(attributes);
            // A null or empty product both fall through to the resource text, so the result is
            // never the empty product string.
            if (!IsEmptyString(product))
                return product;
            return StringResources.ResourceStrings.f2culSPJYK(9622);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetProductAndVersion()
        {
            System.Text.StringBuilder builder = new System.Text.StringBuilder();
            System.Reflection.Assembly assembly = (System.Reflection.Assembly)GetEntryAssemblyObject();
            object[] attributes = (object[])GetAssemblyAttributes(assembly, true);
            string product = (string)SearchProductAttribute(attributes);
            // Only null is tested here, unlike GetProductName, so an empty product still adds the
            // separator text before the version.
            if (product != null)
                AppendText(builder, ConcatStrings(product, StringResources.ResourceStrings.f2culSPJYK(9690)));
            // This label uses the FormatAssemblyVersion table of formats, not the FormatVersion
            // table used by BuildSummary.
            string version = (string)GetAssemblyVersionText(assembly);
            if (version != null)
                AppendText(builder, version);
            return builder.ToString();
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string BuildSummary()
        {
            System.Text.StringBuilder builder = new System.Text.StringBuilder();
            System.Reflection.Assembly assembly = (System.Reflection.Assembly)GetEntryAssemblyObject();
            object[] attributes = (object[])GetAssemblyAttributes(assembly, true);
            string product = (string)SearchProductAttribute(attributes);
            // Each part that is present goes on its own line, and a missing part adds no blank
            // line.
            if (product != null)
                AppendLineText(builder, product);
            string version = (string)GetVersionText(assembly);
            if (version != null)
                AppendLineText(builder, version);
            string copyright = (string)GetCopyrightAndCompany(attributes);
            if (copyright != null)
                AppendLineText(builder, copyright);
            // This closing line is appended unconditionally, so the summary always ends with it
            // and a trailing newline.
            AppendLineText(builder, StringResources.ResourceStrings.f2culSPJYK(9696));
            return builder.ToString();
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string FormatVersion(object assembly)
        {
            // The version comes from the assembly's name, not from any file or informational
            // version attribute.
            System.Reflection.AssemblyName name = (System.Reflection.AssemblyName)GetAssemblyName(assembly);
            System.Version version = (System.Version)GetAssemblyVersion(name);
            switch (GetRevision(version))
            {
                case 0:
                    return (string)FormatWithFourArgs(StringResources.ResourceStrings.f2culSPJYK(9740), GetMajor(version), GetMinor(version), GetBuild(version));
                case 1:
                    return (string)FormatWithFourArgs(StringResources.ResourceStrings.f2culSPJYK(9818), GetMajor(version), GetMinor(version), GetBuild(version));
                case 2:
                    return (string)FormatWithFourArgs(StringResources.ResourceStrings.f2culSPJYK(9882), GetMajor(version), GetMinor(version), GetBuild(version));
                case 3:
                    return (string)FormatWithThreeArgs(StringResources.ResourceStrings.f2culSPJYK(9972), GetMajor(version), GetMinor(version));
                default:
                    return (string)FormatWithArray(StringResources.ResourceStrings.f2culSPJYK(10006), new object[] { GetMajor(version), GetMinor(version), GetBuild(version), GetRevision(version) });
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string FormatAssemblyVersion(object assembly)
        {
            System.Reflection.AssemblyName name = (System.Reflection.AssemblyName)GetAssemblyName(assembly);
            System.Version version = (System.Version)GetAssemblyVersion(name);
            // Same selection by revision as FormatVersion, but with a separate set of resource
            // keys, so the two methods can format the same version differently.
            switch (GetRevision(version))
            {
                case 0:
                    return (string)FormatWithFourArgs(StringResources.ResourceStrings.f2culSPJYK(10072), GetMajor(version), GetMinor(version), GetBuild(version));
                case 1:
                    return (string)FormatWithFourArgs(StringResources.ResourceStrings.f2culSPJYK(10122), GetMajor(version), GetMinor(version), GetBuild(version));
                case 2:
                    return (string)FormatWithFourArgs(StringResources.ResourceStrings.f2culSPJYK(10158), GetMajor(version), GetMinor(version), GetBuild(version));
                case 3:
                    return (string)FormatWithThreeArgs(StringResources.ResourceStrings.f2culSPJYK(10190), GetMajor(version), GetMinor(version));
                default:
                    return (string)FormatWithArray(StringResources.ResourceStrings.f2culSPJYK(10208), new object[] { GetMajor(version), GetMinor(version), GetBuild(version), GetRevision(version) });
            }
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string FindProduct(object attributes)
        {
            // Returns the first matching attribute and stops, so a later product attribute is
            // never read. If no attribute matches, the result is null.
            for (
                int i = 0; i < 
          ((object[])attributes).Length; 
                    i++)
            {
                object o;
                o = ((object[])attributes)[i];
                // The double negation means the type must equal AssemblyProductAttribute exactly;
                // a subclass of it is not matched.
                if (!(o.GetType() !=
                    typeof(System.Reflection.AssemblyProductAttribute)))
                    return ((System.Reflection.AssemblyProductAttribute)o).Product;

            }
            return null;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string DescribeCopyrightAndCompany(object attributes)
        {
            // Both values may be null when the attribute is missing, and IsEmptyString treats null
            // and empty alike.
            string company = (string)ReadCompanyAttribute(attributes);
            string copyright = (string)ReadCopyrightAttribute(attributes);
            if (IsEmptyString(company) && IsEmptyString(copyright))
                return null;
            if (IsEmptyString(company))
                return copyright;
            if (!IsEmptyString(copyright))
                return (string)ConcatThreeStrings(copyright, StringResources.ResourceStrings.f2culSPJYK(10258), company);
            return company;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string FindCompany(object attributes)
        {
            for (
            int i = 0; i <
                ((object[])attributes).Length; i++)
            {
                object o;
                o = ((object[])attributes)[i];
                // Exact type comparison, as in FindProduct, so only the first
                // AssemblyCompanyAttribute is used.
                if (o.GetType() !=
                    typeof(System.Reflection.AssemblyCompanyAttribute))
                    continue;
                return ((System.Reflection.AssemblyCompanyAttribute)o).Company;

            }
            return null;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string FindCopyright(object attributes)
        {
            for (
            int i = 0; i <
                                  ((object[])attributes).Length; i++)
            {
                object o;
                o = ((object[])attributes)[i];
                // Exact type comparison again; the first AssemblyCopyrightAttribute wins and null
                // means none was found.
                if (o.GetType() !=
                    typeof(System.Reflection.AssemblyCopyrightAttribute))
                    continue;
                return ((System.Reflection.AssemblyCopyrightAttribute)o).Copyright;

            }
            return null;
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetEntryAssemblyObject()
        {
            // Returns null when no managed entry point started the process; callers pass that on
            // and fail when they first dereference it.
            return System.Reflection.Assembly.GetEntryAssembly();
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetAssemblyLocation(object assembly)
        {
            return ((System.Reflection.Assembly)assembly).Location;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetFileNameOf(object path)
        {
            return System.IO.Path.GetFileName((string)path);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetDirectoryOf(object path)
        {
            return System.IO.Path.GetDirectoryName((string)path);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetAssemblyAttributes(object assembly, bool inherit)
        {
            // The attribute array is shared by the Find methods, which walk it in order; each call
            // here builds a fresh array.
            return ((System.Reflection.Assembly)assembly).GetCustomAttributes(inherit);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object SearchProductAttribute(object attributes)
        {
            return FindProduct(attributes);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool IsEmptyString(object value)
        {
            // Casting a non-string throws InvalidCastException, while null is fine and counts as
            // empty.
            return string.IsNullOrEmpty((string)value);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object ConcatStrings(object first, object second)
        {
            // string.Concat treats a null argument as empty, so a null second part adds nothing.
            return string.Concat((string)first, (string)second);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object AppendText(object builder, object text)
        {
            // Returns the same builder, so callers may ignore the result without losing the
            // appended text.
            return ((System.Text.StringBuilder)builder).Append((string)text);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetAssemblyVersionText(object assembly)
        {
            return FormatAssemblyVersion(assembly);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object AppendLineText(object builder, object text)
        {
            // AppendLine ends the text with Environment.NewLine, so line breaks follow the
            // platform.
            return ((System.Text.StringBuilder)builder).AppendLine((string)text);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetVersionText(object assembly)
        {
            return FormatVersion(assembly);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetCopyrightAndCompany(object attributes)
        {
            return DescribeCopyrightAndCompany(attributes);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetAssemblyName(object assembly)
        {
            return ((System.Reflection.Assembly)assembly).GetName();
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetAssemblyVersion(object assemblyName)
        {
            return ((System.Reflection.AssemblyName)assemblyName).Version;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int GetRevision(object version)
        {
            return ((System.Version)version).Revision;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int GetMajor(object version)
        {
            return ((System.Version)version).Major;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int GetMinor(object version)
        {
            return ((System.Version)version).Minor;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int GetBuild(object version)
        {
            return ((System.Version)version).Build;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object FormatWithFourArgs(object format, object first, object second, object third)
        {
            // A null format string makes string.Format throw ArgumentNullException; the numbers
            // are boxed to object by the callers.
            return string.Format((string)format, (object)first, (object)second, (object)third);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object FormatWithThreeArgs(object format, object first, object second)
        {
            return string.Format((string)format, first, second);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object FormatWithArray(object format, object args)
        {
            // The array is used as the whole argument list, so its order must match the
            // placeholders {0} to {3}.
            return string.Format((string)format, (object[])args);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static System.Type GetTypeFromHandle(System.RuntimeTypeHandle handle)
        {
            return System.Type.GetTypeFromHandle(handle);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool AreTypesEqual(System.Type left, System.Type right)
        {
            // Compares Type references with the == operator on Type.
            return left == right;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object ReadProductValue(object attribute)
        {
            // A direct cast, so passing any other attribute type throws InvalidCastException.
            return ((System.Reflection.AssemblyProductAttribute)attribute).Product;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object ReadCompanyAttribute(object attributes)
        {
            return FindCompany(attributes);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object ReadCopyrightAttribute(object attributes)
        {
            return FindCopyright(attributes);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object ConcatThreeStrings(object first, object second, object third)
        {
            // Used only when both outer parts are non-empty, which keeps the separator from
            // standing alone.
            return string.Concat((string)first, (string)second, (string)third);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object ReadCompany(object attribute)
        {
            // Casts and reads the Company text; a different attribute type throws
            // InvalidCastException.
            return ((System.Reflection.AssemblyCompanyAttribute)attribute).Company;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object ReadCopyright(object attribute)
        {
            return ((System.Reflection.AssemblyCopyrightAttribute)attribute).Copyright;
        }
    }
}
