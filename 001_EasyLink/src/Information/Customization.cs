using System;

namespace EasyLink.Information
{
   /// <summary>
   /// This class contain all the customization values, looked up by key.
   /// </summary>
   public class Customization
   {
      /// <summary>
      /// The key is fixed at construction. originalValue keeps the initial value so that changes
      /// made through set can be told apart.
      /// </summary>
      class CustomizationData
      {
         private string key;
         public string originalValue;
         public string value;

         public CustomizationData(string newKey, string newValue)
         {
            key = newKey;
            originalValue = newValue;
            value = newValue;
         }

         public bool IsSamekey(string newKey)
         {
            // The comparison is ordinal and case sensitive, so "Language" does not find
            // "language".
            if (key.Equals(newKey))
            {
               return true;
            }
            return false;
         }
      }


      /// <summary>
      /// Customization information typ information about the company that this application is customized for.
      /// </summary>
      private static CustomizationData[] CustomizationInformation = {
         new CustomizationData("applicationname", null),
         new CustomizationData("companyaddress1", null),
         new CustomizationData("companyaddress2", null),
         new CustomizationData("companyaddress3", null),
         new CustomizationData("companycountry", null),
         new CustomizationData("companyphonenumber", null),
         new CustomizationData("companyfaxnumber", null),
         new CustomizationData("companyemail", null),
         new CustomizationData("companyname", null),
         new CustomizationData("companyhomepage", null),
         new CustomizationData("applicationinformationurl", null),
         new CustomizationData("copyright", null),
         new CustomizationData("temperature", null),
         new CustomizationData("distance", null),
         new CustomizationData("language", null),
         new CustomizationData("licensenumber", null),
         new CustomizationData("datatopdir", null),
         new CustomizationData("templatedir", null)
      };




      /// <summary>
      /// Get the requested information
      /// </summary>
      /// <param name="key">Requested key</param>
      /// <returns>Value of that key, returns null if that key does not exists</returns>
      public static string get(string key)
      {
         foreach (CustomizationData tmp in CustomizationInformation)
         {
            if (tmp.IsSamekey(key))
            {
               return tmp.value;
            }
         }
         // null means the key is unknown. A known key that has not been set also returns null, so
         // the two cases cannot be told apart.
         return null;
      }

      /// <summary>
      /// Set value of key if the key exists
      /// </summary>
      /// <param name="key">Key to set</param>
      /// <param name="value">New value</param>
      /// <returns>True if key was set, false if key does not exists</returns>
      public static bool set(string key, string value)
      {
         for (int i = 0; i < CustomizationInformation.Length; i++)
         {
            if (CustomizationInformation[i].IsSamekey(key))
            {
               CustomizationInformation[i].value = value;
               return true;
            }
         }

         return false;
      }

   } // End of class
} // End of namspace
