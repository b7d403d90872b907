using System;
using System.Windows;
using System.Windows.Controls;
using System.Linq;
using System.Reflection;

namespace PlaceBlockGroup
{
	/// <summary>
	/// Interaction logic for InformationWindow.xaml
	/// </summary>
	public partial class InformationWindow : Window
	{
		public InformationWindow()
		{
			InitializeComponent();

			// Set the text of the Description label according to the Description of the dll
			LabelDescription.Content = string.Empty;
			// The labels come from the attributes of this add-in's assembly, not from the host
			// application.
			Assembly currWindow = System.Reflection.Assembly.GetExecutingAssembly();
			var descriptionAttribute = currWindow.GetCustomAttributes(typeof(AssemblyDescriptionAttribute), false).OfType<AssemblyDescriptionAttribute>().FirstOrDefault();
			if (descriptionAttribute != null)
			{
				LabelDescription.Content = descriptionAttribute.Description;
			}

			// Set the text of the Product label according to the Product data of the dll
			LabelProduct.Content = string.Empty;
			var productAttribute = currWindow.GetCustomAttributes(typeof(AssemblyProductAttribute), false).OfType<AssemblyProductAttribute>().FirstOrDefault();
			if (productAttribute != null)
			{
				LabelProduct.Content = productAttribute.Product;
			}

			// Set the text of the Version label according to the FileVersion value of the dll
			LabelVersion.Content = string.Empty;
			// The file version is shown, not the assembly version, and the two can differ.
			var fileVersionAttribute = currWindow.GetCustomAttributes(typeof(AssemblyFileVersionAttribute), false).OfType<AssemblyFileVersionAttribute>().FirstOrDefault();
			if (fileVersionAttribute != null)
			{
				LabelVersion.Content = fileVersionAttribute.Version;
			}

			// Set the text of the Copyright label according to the Copyright data of the dll
			LabelCopyright.Content = string.Empty;
			var copyrightAttribute = currWindow.GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false).OfType<AssemblyCopyrightAttribute>().FirstOrDefault();
			if (copyrightAttribute != null)
			{
				LabelCopyright.Content = copyrightAttribute.Copyright;
			}

			// Set the text of the Company label according to the Company data of the dll
			var companyAttribute = currWindow.GetCustomAttributes(typeof(AssemblyCompanyAttribute), false).OfType<AssemblyCompanyAttribute>().FirstOrDefault();
			// The clear comes after the lookup here, but the result is the same as for the other
			// labels.
			LabelCompany.Content = string.Empty;
			if (companyAttribute != null)
			{
				LabelCompany.Content = companyAttribute.Company;
			}
		}

		private void ButtonClose_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}
	}
}
