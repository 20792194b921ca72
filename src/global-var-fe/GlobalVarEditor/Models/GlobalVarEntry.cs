/*
 * One editable name and value row that raises change notifications only on real changes and
 * re-detects its type whenever its value changes, so the type normally follows the text.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using GlobalVarEditor.Services;

namespace GlobalVarEditor.Models;

public class GlobalVarEntry : INotifyPropertyChanged
{
    private string _name = string.Empty;
    private GVType _type = GVType.String;
    private string _value = string.Empty;

    public string Name
    {
        get => _name;
        set
        {
            if (_name == value) return;
            _name = value;
            OnPropertyChanged();
        }
    }

    public GVType Type
    {
        get => _type;
        // Internal, so the grid cannot set it, but the file service can override the detected type
        // after loading.
        internal set
        {
            if (_type == value) return;
            _type = value;
            OnPropertyChanged();
        }
    }

    public string Value
    {
        get => _value;
        set
        {
            if (_value == value) return;
            _value = value;
            OnPropertyChanged();
            // Runs after the Value notification, so listeners see the new value before the type
            // changes.
            Type = GVTypeDetector.Detect(_value);
        }
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    private void OnPropertyChanged([CallerMemberName] string? propName = null)
        => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
}
