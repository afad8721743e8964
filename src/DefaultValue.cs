/*
 * Reads and writes string values under a per-user registry key, which each instance opens,
 * creating it if absent, when its field is initialized.
 */
using System.Security.AccessControl;
using Microsoft.Win32;
using Newtonsoft.Json;

namespace TelviDex
{
    class DefaultValue
    {
        RegistryKey reg = Registry.CurrentUser.CreateSubKey("SoftWare").CreateSubKey("TelviDex");

        public DefaultValue()
        {
        }

        public string getRegistry(string strName)
        {
            // 레지스트리 값에 strName 같은 이름이 없으면 "" 리턴
            return reg.GetValue(strName, "").ToString();
        }

        public void setRegistry(string strName, string strValue)
        {
            reg.SetValue(strName, strValue);
        }


    }
}
