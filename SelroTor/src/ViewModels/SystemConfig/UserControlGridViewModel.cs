/*
 * Shows the stored users in a paged grid and writes the current page's changes in one Save. Query
 * fetches every user matching the search in a single call and hands them to the page model, which
 * keeps the current page's rows together with their original copies. Add and Delete change only
 * those rows; Save compares them with the originals to find added, removed and changed users,
 * validates the names, numbers the new users, submits the three sets and queries again. The role
 * list maps role names to IDs both ways and is replaced whenever the roles page sends its
 * roles-updated message. A page change or close with unsaved changes first asks whether to save.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Mvvm.Messaging.Messages;
using DataBaseStorage;
using QualeNia.AutoRegister;
using QualeNia.AutoRegister.Attributes;
using QualeNia.Interfaces;
using QualeNia.Services;
using Scada.Data.Entities;
using SelroTor.Messages;
using SelroTor.Models;
using SelroTor.ViewManagers;
using System.Collections.ObjectModel;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using XvisualControls.Args;
using XvisualControls.Controls;

namespace SelroTor.ViewModels.SystemConfig;

/// <summary>
/// The users of the static data, found by name and paged in the grid. Additions, changes and
/// deletions of the page are stored together by Save; users numbered below 100 are built in and
/// cannot be deleted.
/// </summary>
[RegisterAsService(Lifetime.Transient)]
public partial class UserControlGridViewModel : ViewModelBase, ICloseGuard
{
    /// <summary>
    /// The page size that shows all users on one page.
    /// </summary>
    private const int AllPageSize = 100000;
    /// <summary>
    /// Users numbered below this are built in, and new users get IDs from this up.
    /// </summary>
    private const int FirstUserID = 100;

    private readonly UserService userService;
    private readonly StaticDataContext dataContext;
    private readonly WindowManager windowManager;
    /// <summary>
    /// The roles used to turn a user's role IDs into names for the grid and back; LoadRoles
    /// replaces it.
    /// </summary>
    private List<Role> roles = [];

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(DeleteCommand))]
    private UserModel _SelectedUser;

    public UserControlGridViewModel(UserService userService, StaticDataContext dataContext, DataGridShowViewModel columnShow,
        IMessenger messenger, WindowManager windowManager)
    {
        this.userService = userService;
        this.dataContext = dataContext;
        this.windowManager = windowManager;
        ColumnShow = columnShow;
        Search = new SearchModel { Watermark = this["SearchUserName"] };
        Page = new PageModel<UserModel> { PageSizeOptions = ["5", "10", "20", "All"] };
        // Roles are loaded before the columns and the first query, since the role column and
        // ToModel both read them.
        LoadRoles(dataContext.Orm.Select<Role>().ToList());
        columnShow.SetColumns(CreateColumns());
        // The handler gets the recipient passed in, so the lambda does not hold on to this view
        // model.
        messenger.Register<UserControlGridViewModel, ValueChangedMessage<List<Role>>, string>(this, MessagingTokens.MessageRolesUpdated,
            (recipient, message) => recipient.LoadRoles(message.Value));
        // Starts the first query while the view model is built, without awaiting it.
        QueryCommand.Execute(null);
    }

    public SearchModel Search { get; }

    public PageModel<UserModel> Page { get; }

    public DataGridShowViewModel ColumnShow { get; }

    /// <summary>
    /// The names of the roles a user can have.
    /// </summary>
    public ObservableCollection<string> RoleNames { get; } = [];

    private bool CanDelete => SelectedUser != null;

    [RelayCommand]
    private async Task Query()
    {
        // Page 1 with the very large page size returns all matching users at once; the page model
        // then splits them by the chosen page size, starting on page 1.
        var result = await userService.Query(1, AllPageSize, Search.SearchText);
        Page.Load(result.Items.Select(ToModel), 1, Page.PageSize);
    }

    [RelayCommand]
    private void Add()
    {
        // A new user starts enabled and gets its ID only when Save numbers it.
        var user = new UserModel { IsAddNew = true, Enabled = true };
        Page.CurrentPageItems.Add(user);
        SelectedUser = user;
    }

    [RelayCommand(CanExecute = nameof(CanDelete))]
    private void Delete()
    {
        // A row added since the last query can always be removed; a stored user below 100 cannot.
        if (!SelectedUser.IsAddNew && SelectedUser.ID < FirstUserID)
        {
            windowManager.ShowMessage(this["BuiltInUserNotDeleted"], this["Users"]);
            return;
        }
        // Only the row leaves the page; Save deletes the stored user when it finds the user
        // missing from the page.
        Page.CurrentPageItems.Remove(SelectedUser);
    }

    [RelayCommand]
    private async Task Save()
    {
        var added = Page.CurrentPageItems.Where(u => u.IsAddNew).ToList();
        // Removed users are originals with no stored row of the same ID left on the page; changed
        // users are stored rows whose original differs by SameAs.
        var deleted = Page.CurrentPageOrigin.Where(o => Page.CurrentPageItems.All(u => u.ID != o.ID || u.IsAddNew)).ToList();
        var updated = Page.CurrentPageItems.Where(u => !u.IsAddNew && Page.CurrentPageOrigin.Any(o => o.ID == u.ID && !o.SameAs(u))).ToList();

        // The names of loaded users not being removed, plus the new users' names, must differ in
        // any case, so "Bob" and a new "bob" stop Save.
        var names = Page.AllItems.Where(u => !deleted.Any(d => d.ID == u.ID)).Select(u => u.Name).Concat(added.Select(u => u.Name)).ToList();
        // A new user needs a name and a password; stored users are not checked here.
        if (added.Any(u => string.IsNullOrWhiteSpace(u.Name) || string.IsNullOrEmpty(u.Password)))
        {
            windowManager.ShowMessage(this["UserNamePasswordEmpty"], this["Users"]);
            return;
        }
        if (names.Count != names.Distinct(StringComparer.OrdinalIgnoreCase).Count())
        {
            windowManager.ShowMessage(this["UserNameDuplicated"], this["Users"]);
            return;
        }

        // Soft-deleted users keep their numbers, so they count too.
        int nextID = Math.Max(FirstUserID, dataContext.Orm.Select<User>().DisableGlobalFilter("SoftDelete").ToList()
            .Select(u => u.ID).DefaultIfEmpty().Max() + 1);
        // New users are numbered upward from one above the highest ID: with 104 the highest, three
        // new users get 105, 106 and 107, and with no users at all 0 + 1 is raised to 100.
        foreach (var user in added)
            user.ID = nextID++;

        // New users have no stored password and so are always hashed, removed users keep theirs,
        // and changed users pass their original, so a password is hashed only when it was changed.
        await userService.SubmitPageAsync(
            added.Select(u => ToUser(u, null)).ToList(),
            deleted.Select(u => ToUser(u, u.Password)).ToList(),
            updated.Select(u => ToUser(u, Page.CurrentPageOrigin.First(o => o.ID == u.ID).Password)).ToList());
        // Querying again reloads the page and its originals, so the saved rows no longer count as
        // changes.
        await Query();
        windowManager.ShowMessage(this["SavedSuccessfully"], this["Users"]);
    }

    /// <summary>
    /// Unsaved changes of the page are saved, dropped or kept by the user's choice; keeping them
    /// stops the page change.
    /// </summary>
    [RelayCommand]
    private async Task PageChanging(PageChangingEventArgs args)
    {
        args.AllowChange = await ConfirmLeaveAsync();
    }

    /// <summary>
    /// The close waits for the same question, and any save it starts, before answering.
    /// </summary>
    public (bool, string) CanClose() => (ConfirmLeaveAsync().GetAwaiter().GetResult(), string.Empty);

    private async Task<bool> ConfirmLeaveAsync()
    {
        if (!HasChanges())
            return true;
        var result = windowManager.ShowMessage(this["UnsavedChanges"], this["Users"], MessageViewType.YesNoCancelType);
        if (result == MessageViewResult.YesResult)
            await Save();
        // Yes saves and allows leaving, No allows leaving and drops the edits, and Cancel stays.
        return result != MessageViewResult.CancelResult;
    }

    /// <summary>
    /// The page has changes when rows were added or removed, when a row is new, or when a row has
    /// no identical original by SameAs.
    /// </summary>
    private bool HasChanges() =>
        Page.CurrentPageItems.Count != Page.CurrentPageOrigin.Count ||
        Page.CurrentPageItems.Any(u => u.IsAddNew || !Page.CurrentPageOrigin.Any(o => o.ID == u.ID && o.SameAs(u)));

    private void LoadRoles(List<Role> roleList)
    {
        roles = roleList;
        RoleNames.Clear();
        // RoleNames feeds the role column's choices, so a roles update shows up there.
        RoleNames.AddRange(roles.Select(r => r.Name));
    }

    /// <summary>
    /// The ID column is read-only, and the name can be typed only for new users.
    /// </summary>
    private IEnumerable<DataGridColumn> CreateColumns() =>
    [
        new DataGridTextColumn { Header = this["UserID"], Binding = new Binding(nameof(UserModel.ID)), IsReadOnly = true },
        new DataGridTextColumn { Header = this["UserName"], Binding = Edited(nameof(UserModel.Name)), EditingElementStyle = NewUsersOnly() },
        new DataGridTextColumn { Header = this["DisplayName"], Binding = Edited(nameof(UserModel.DisplayName)) },
        new DataGridPasswordColumn { Header = this["Password"], Binding = Edited(nameof(UserModel.Password)) },
        new DataGridCheckBoxColumn { Header = this["Enabled"], Binding = Edited(nameof(UserModel.Enabled)) },
        new DataGridMultiComboBoxColumn { Header = this["Roles"], ItemsSource = RoleNames, SelectedItemsPropertyName = nameof(UserModel.RolesStrItems) },
        new DataGridTextColumn { Header = this["Descr"], Binding = Edited(nameof(UserModel.Descr)) }
    ];

    /// <summary>
    /// An edited cell reaches its user as it is typed, so Save and a page change see it without the cell
    /// being left first.
    /// </summary>
    private static Binding Edited(string path) => new(path) { UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged };

    /// <summary>
    /// Save stores the name of a new user only, so a stored user's name cannot be edited.
    /// </summary>
    private static Style NewUsersOnly()
    {
        // The base style keeps the box read-only, and this trigger lifts that for rows whose
        // IsAddNew is true; basing the style on the column's default editing style keeps its look.
        var newUser = new DataTrigger { Binding = new Binding(nameof(UserModel.IsAddNew)), Value = true };
        newUser.Setters.Add(new Setter(TextBoxBase.IsReadOnlyProperty, false));
        var style = new Style(typeof(TextBox), DataGridTextColumn.DefaultEditingElementStyle);
        style.Setters.Add(new Setter(TextBoxBase.IsReadOnlyProperty, true));
        style.Triggers.Add(newUser);
        return style;
    }

    /// <summary>
    /// Role IDs that match no known role are left out of the names.
    /// </summary>
    private UserModel ToModel(User user) => new()
    {
        ID = user.ID,
        Name = user.Name,
        DisplayName = user.DisplayName,
        Password = user.Password,
        Enabled = user.Enabled,
        Descr = user.Descr,
        RoleID = user.RoleID,
        RolesStrItems = [.. user.Roles.Select(id => roles.FirstOrDefault(r => r.ID == id)?.Name).Where(name => name != null)]
    };

    /// <summary>
    /// A password other than the stored hash is a new password and is stored as its SHA-256 hash,
    /// as the web checks it.
    /// </summary>
    private User ToUser(UserModel model, string storedPassword)
    {
        // A name with no matching role gives null, which OfType<int> drops.
        var roleIDs = model.RolesStrItems.Select(name => roles.FirstOrDefault(r => r.Name == name)?.ID).OfType<int>().ToList();
        // A new user's main RoleID is its first chosen role, or 0 with none, while a stored user
        // keeps its RoleID and has only its role set replaced; a changed password is stored as the
        // 64-character upper-case hex of its hash, and a null one is hashed as the empty string.
        return new User
        {
            ID = model.ID,
            Name = model.Name,
            DisplayName = model.DisplayName,
            Password = model.Password == storedPassword ? model.Password :
                Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(model.Password ?? ""))),
            Enabled = model.Enabled,
            Descr = model.Descr,
            RoleID = model.IsAddNew ? roleIDs.FirstOrDefault() : model.RoleID,
            Roles = roleIDs
        };
    }
}
