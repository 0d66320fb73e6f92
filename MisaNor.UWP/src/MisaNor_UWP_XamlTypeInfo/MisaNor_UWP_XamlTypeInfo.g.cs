#pragma warning disable 1591
namespace MisaNor.UWP.MisaNor_UWP_XamlTypeInfo
{
    using global::System;
    using global::System.Collections.Generic;
    
    using global::Windows.UI.Xaml;
    using global::Windows.UI.Xaml.Controls;
    using global::Windows.UI.Xaml.Controls.Primitives;
    using global::Windows.UI.Xaml.Data;
    using global::Windows.UI.Xaml.Input;
    using global::Windows.UI.Xaml.Interop;
    using global::Windows.UI.Xaml.Media;
    using global::Windows.UI.Xaml.Media.Animation;
    using global::Windows.UI.Xaml.Navigation;
    
    
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Windows.UI.Xaml.Build.Tasks"," 10.0.16.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal partial class XamlTypeInfoProvider
    {
        private List<global::Windows.UI.Xaml.Markup.IXamlMetadataProvider> _otherProviders;
        
        /// <summary>
        /// GetXamlTypeByType(Type type)
        /// </summary>
        public global::Windows.UI.Xaml.Markup.IXamlType GetXamlTypeByType(global::System.Type type)
        {
            global::Windows.UI.Xaml.Markup.IXamlType result;
            if (this._xamlTypeCacheByType.TryGetValue(type , out result))
            {
                return result;
            }
            int typeIndex = LookupTypeIndexByType(type);
            if((typeIndex != -1))
            {
                result = this.CreateXamlType(typeIndex);
            }
            global::MisaNor.UWP.MisaNor_UWP_XamlTypeInfo.XamlUserType userType = result as global::MisaNor.UWP.MisaNor_UWP_XamlTypeInfo.XamlUserType;
            if (((result == null) || ((userType != null) 
                        && (userType.IsReturnTypeStub && !userType.IsLocalType))))
            {
                global::Windows.UI.Xaml.Markup.IXamlType foundType = this.CheckOtherMetadataProvidersForType(type);
                if ((foundType != null))
                {
                    if (((foundType.IsConstructible == true) 
                                || (result == null)))
                    {
                        result = foundType;
                    }
                }
            }
            if ((result != null))
            {
                this._xamlTypeCacheByName.Add(result.FullName, result);
                this._xamlTypeCacheByType.Add(result.UnderlyingType, result);
            }
            return result;
        }
        
        /// <summary>
        /// GetXamlTypeByName(string typeName)
        /// </summary>
        public global::Windows.UI.Xaml.Markup.IXamlType GetXamlTypeByName(string typeName)
        {
            if (string.IsNullOrEmpty(typeName))
            {
                return null;
            }
            global::Windows.UI.Xaml.Markup.IXamlType result;
            if (this._xamlTypeCacheByName.TryGetValue(typeName , out result))
            {
                return result;
            }
            int typeIndex = LookupTypeIndexByName(typeName);
            if((typeIndex != -1))
            {
                result = this.CreateXamlType(typeIndex);
            }
            global::MisaNor.UWP.MisaNor_UWP_XamlTypeInfo.XamlUserType userType = result as global::MisaNor.UWP.MisaNor_UWP_XamlTypeInfo.XamlUserType;
            if (((result == null) || ((userType != null) 
                        && (userType.IsReturnTypeStub && !userType.IsLocalType))))
            {
                global::Windows.UI.Xaml.Markup.IXamlType foundType = this.CheckOtherMetadataProvidersForName(typeName);
                if ((foundType != null))
                {
                    if (((foundType.IsConstructible == true) 
                                || (result == null)))
                    {
                        result = foundType;
                    }
                }
            }
            if ((result != null))
            {
                this._xamlTypeCacheByName.Add(result.FullName, result);
                this._xamlTypeCacheByType.Add(result.UnderlyingType, result);
            }
            return result;
        }
        
        /// <summary>
        /// GetMemberByLongName(string longMemberName)
        /// </summary>
        public global::Windows.UI.Xaml.Markup.IXamlMember GetMemberByLongName(string longMemberName)
        {
            if (string.IsNullOrEmpty(longMemberName))
            {
                return null;
            }
            global::Windows.UI.Xaml.Markup.IXamlMember result;
            if (this._xamlMembers.TryGetValue(longMemberName , out result))
            {
                return result;
            }
            result = CreateXamlMember(longMemberName);
            if ((result != null))
            {
                this._xamlMembers.Add(longMemberName, result);
            }
            return result;
        }
    }
}

#pragma warning restore 1591
