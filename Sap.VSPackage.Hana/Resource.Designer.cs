using System;
using System.Resources;
using System.Globalization;
using System.Windows.Forms;
using System.Threading;
using System.Reflection;

namespace Sap.VSPackage.Hana {
	///<summary>
	/// Strongly-typed and parameterized string resources.
	///</summary>
	public class Resource {

		private enum Language {
			English
		}

		public static void ChangeCurrentUICulture() {
			Language language = GetLanguage();
	
			System.Globalization.CultureInfo cultureInfo = null;
			switch(language){
				case Language.English:
					Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(1033);
					return;
			}

			try{
				Thread.CurrentThread.CurrentUICulture = cultureInfo;
			}
			catch(Exception){
				Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(1033);
			}
		}

		///<summary>
		/// Returns a resource string.
		/// name: resource string name.
		/// assembly: owner assembly.
		///</summary>
		public static string GetString(String name, Assembly assembly) {
			
			ChangeCurrentUICulture();
			// get settings.
			ResourceManager resourceManager = new ResourceManager(assembly.GetName().Name + ".Strings", assembly);

			// get resource.
			return resourceManager.GetString(name, Thread.CurrentThread.CurrentUICulture);
		}

		private static Language GetLanguage(){
			return Language.English;
		}
	}
}
