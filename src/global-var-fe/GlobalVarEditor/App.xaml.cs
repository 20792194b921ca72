using System.Windows;

namespace GlobalVarEditor;

public partial class App : Application
{
}
