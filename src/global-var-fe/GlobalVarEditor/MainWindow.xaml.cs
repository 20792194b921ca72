/*
 * Main editor window that keeps global variable entries in an observable collection, remembers the
 * file they came from and whether there are unsaved edits, and routes menu clicks and Ctrl+N/O/S
 * to new, open and save. The collection and each entry in it are subscribed to, so any add,
 * removal or edit sets the dirty flag, which refreshes the title and status bar. New, open and
 * closing first pass through ConfirmDiscardChanges, which may save, and loading and saving go
 * through GlobalVarFileService.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Windows;
using GlobalVarEditor.Models;
using GlobalVarEditor.Services;
using Microsoft.Win32;

namespace GlobalVarEditor;

public partial class MainWindow : Window, INotifyPropertyChanged
{
    /// <summary>
    /// Replaced only through the Entries setter so that event subscriptions move with it.
    /// </summary>
    private ObservableCollection<GlobalVarEntry> _entries = [];
    private string? _currentFilePath;
    private bool _isDirty;

    public event PropertyChangedEventHandler? PropertyChanged;

    public ObservableCollection<GlobalVarEntry> Entries
    {
        get => _entries;
        // Unhooking the old collection first stops its entries from marking the window dirty once
        // they are gone, and the change notification rebinds the grid to the new list.
        private set
        {
            UnhookEntries(_entries);
            _entries = value;
            HookEntries(_entries);
            OnPropertyChanged(nameof(Entries));
        }
    }

    /// <summary>
    /// Computed, so nothing raises its change automatically; UpdateStatus does. Example: file
    /// vars.json with edits gives "Global Var Editor - vars.json *".
    /// </summary>
    public string WindowTitle =>
        "Global Var Editor - " +
        (_currentFilePath is null ? "Nuovo file" : Path.GetFileName(_currentFilePath)) +
        (_isDirty ? " *" : "");

    public MainWindow()
    {
        InitializeComponent();
        DataContext = this;

        // The first collection is assigned to the field directly, not through the setter, so it
        // has to be hooked here.
        HookEntries(_entries);
        PreviewKeyDown += MainWindow_PreviewKeyDown;

        UpdateStatus();
    }

    private void MainWindow_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
    {
        // Requires Control alone, so Ctrl+Shift+S falls through. As a preview event it runs before
        // the focused control, and setting Handled keeps the grid from acting on these keys.
        if (System.Windows.Input.Keyboard.Modifiers != System.Windows.Input.ModifierKeys.Control)
            return;

        switch (e.Key)
        {
            case System.Windows.Input.Key.N:
                NewFile();
                e.Handled = true;
                break;
            case System.Windows.Input.Key.O:
                OpenFile();
                e.Handled = true;
                break;
            case System.Windows.Input.Key.S:
                SaveFile(forceSaveAs: false);
                e.Handled = true;
                break;
        }
    }

    private void HookEntries(ObservableCollection<GlobalVarEntry> entries)
    {
        entries.CollectionChanged += Entries_CollectionChanged;

        foreach (var entry in entries)
            entry.PropertyChanged += Entry_PropertyChanged;
    }

    private void UnhookEntries(ObservableCollection<GlobalVarEntry> entries)
    {
        entries.CollectionChanged -= Entries_CollectionChanged;

        foreach (var entry in entries)
            entry.PropertyChanged -= Entry_PropertyChanged;
    }

    /// <summary>
    /// Keeps per-entry subscriptions in step with the collection, so edits to a newly added row
    /// mark the file dirty; the add or removal itself also counts as an edit.
    /// </summary>
    private void Entries_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        if (e.NewItems is not null)
            foreach (GlobalVarEntry entry in e.NewItems)
                entry.PropertyChanged += Entry_PropertyChanged;

        if (e.OldItems is not null)
            foreach (GlobalVarEntry entry in e.OldItems)
                entry.PropertyChanged -= Entry_PropertyChanged;

        SetDirty(true);
    }

    private void Entry_PropertyChanged(object? sender, PropertyChangedEventArgs e) => SetDirty(true);

    private void SetDirty(bool dirty)
    {
        _isDirty = dirty;
        UpdateStatus();
    }

    private void UpdateStatus()
    {
        OnPropertyChanged(nameof(WindowTitle));
        StatusFileText.Text = _currentFilePath ?? "Nessun file";
        StatusModifiedText.Text = _isDirty ? "Modificato" : "Salvato";
    }

    private void New_Click(object sender, RoutedEventArgs e) => NewFile();
    private void Open_Click(object sender, RoutedEventArgs e) => OpenFile();
    private void Save_Click(object sender, RoutedEventArgs e) => SaveFile(forceSaveAs: false);
    private void SaveAs_Click(object sender, RoutedEventArgs e) => SaveFile(forceSaveAs: true);
    private void Exit_Click(object sender, RoutedEventArgs e) => Close();

    private void AddRow_Click(object sender, RoutedEventArgs e)
    {
        // The collection handler hooks the new row and marks the file dirty; the empty value
        // leaves its type at the default String.
        Entries.Add(new GlobalVarEntry { Name = "nuovaVariabile", Value = "" });
    }

    private void DeleteRow_Click(object sender, RoutedEventArgs e)
    {
        if (VarsGrid.SelectedItem is GlobalVarEntry selected)
            Entries.Remove(selected);
    }

    /// <summary>
    /// Returns whether the caller may go on. Yes saves, and proceeds only if the save succeeds; No
    /// discards; Cancel or closing the box aborts.
    /// </summary>
    private bool ConfirmDiscardChanges()
    {
        if (!_isDirty) return true;

        var result = System.Windows.MessageBox.Show(
            "Il file corrente contiene modifiche non salvate. Vuoi salvarle prima di continuare?",
            "Modifiche non salvate",
            System.Windows.MessageBoxButton.YesNoCancel,
            System.Windows.MessageBoxImage.Warning);

        return result switch
        {
            System.Windows.MessageBoxResult.Yes => SaveFile(forceSaveAs: false),
            System.Windows.MessageBoxResult.No => true,
            _ => false
        };
    }

    private void NewFile()
    {
        if (!ConfirmDiscardChanges()) return;

        Entries = [];
        _currentFilePath = null;
        SetDirty(false);
    }

    private void OpenFile()
    {
        if (!ConfirmDiscardChanges()) return;

        var dlg = new OpenFileDialog
        {
            Filter = "File JSON (*.json)|*.json|Tutti i file (*.*)|*.*",
            Title = "Apri file variabili"
        };

        if (dlg.ShowDialog() != true) return;

        // Entries and path change only after Load returns, so a read or parse error leaves the
        // open document as it was.
        try
        {
            Entries = GlobalVarFileService.Load(dlg.FileName);
            _currentFilePath = dlg.FileName;
            SetDirty(false);
        }
        catch (Exception ex)
        {
            System.Windows.MessageBox.Show(
                $"Errore durante l'apertura del file:\n{ex.Message}",
                "Errore",
                System.Windows.MessageBoxButton.OK,
                System.Windows.MessageBoxImage.Error);
        }
    }

    /// <summary>
    /// Returns true only when the entries were written, which ConfirmDiscardChanges relies on. The
    /// dialog appears for Save As or when there is no path yet, prefilled with the current name or
    /// variabili.json, and cancelling it returns false without writing.
    /// </summary>
    private bool SaveFile(bool forceSaveAs)
    {
        var path = _currentFilePath;

        if (forceSaveAs || path is null)
        {
            var dlg = new SaveFileDialog
            {
                Filter = "File JSON (*.json)|*.json|Tutti i file (*.*)|*.*",
                Title = "Salva file variabili",
                FileName = path != null ? Path.GetFileName(path) : "variabili.json"
            };

            if (dlg.ShowDialog() != true) return false;
            path = dlg.FileName;
        }

        try
        {
            // Can throw FormatException when a value does not fit its type; the path and dirty
            // flag then stay unchanged.
            GlobalVarFileService.Save(path, Entries);
            _currentFilePath = path;
            SetDirty(false);
            return true;
        }
        catch (Exception ex)
        {
            System.Windows.MessageBox.Show(
                $"Errore durante il salvataggio del file:\n{ex.Message}",
                "Errore",
                System.Windows.MessageBoxButton.OK,
                System.Windows.MessageBoxImage.Error);
            return false;
        }
    }

    private void Window_Closing(object? sender, CancelEventArgs e)
    {
        // Keeps the window open when the user cancels or the save does not succeed.
        if (!ConfirmDiscardChanges())
            e.Cancel = true;
    }

    private void OnPropertyChanged(string name)
        => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
}
