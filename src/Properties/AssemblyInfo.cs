using System.Windows;

// Die Themes dieser Assembly: kein themenspezifisches Wörterbuch, das generische liegt in Themes/Generic.xaml.
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
