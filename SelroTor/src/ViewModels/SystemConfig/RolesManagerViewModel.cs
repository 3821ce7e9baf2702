/*
 * Holds an editable copy of the Role table and writes all pending changes in one Save. A
 * PropertyChanged handler marks a stored role Edited when its name, default page or enabled flag
 * changes; Add marks new roles AddNew, and Delete moves stored roles out of the grid into a
 * pending-deletion list. Save validates the names, then inserts, updates and deletes in that
 * order, reloads, and sends the stored role list under the roles-updated token, which
 * UserControlGridViewModel listens for to refresh its role names. CanClose asks before a window
 * with pending changes closes.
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
using System.ComponentModel;

namespace SelroTor.ViewModels.SystemConfig;

/// <summary>
/// The roles of the static data. Additions, changes and deletions are stored together by Save,
/// which then tells the users grid (MessageRolesUpdated). Roles numbered below 100 are built in:
/// they keep their names and are not deleted; a role some user has is not deleted either.
/// </summary>
[RegisterAsService(Lifetime.Transient)]
public partial class RolesManagerViewModel : ViewModelBase, ICloseGuard
{
    /// <summary>
    /// IDs below this belong to built-in roles, and Add never hands out an ID below it.
    /// </summary>
    private const int FirstRoleID = 100;

    private readonly StaticDataContext dataContext;
    private readonly UserService userService;
    private readonly IMessenger messenger;
    private readonly WindowManager windowManager;
    /// <summary>
    /// Stored roles taken out of the grid but not yet deleted in the table; Add counts their IDs
    /// too, so a pending deletion's ID is not reused before Save.
    /// </summary>
    private readonly List<RoleModel> deletedRoles = [];

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(DeleteCommand))]
    private RoleModel _SelectedRole;

    public RolesManagerViewModel(StaticDataContext dataContext, UserService userService, IMessenger messenger, WindowManager windowManager)
    {
        this.dataContext = dataContext;
        this.userService = userService;
        this.messenger = messenger;
        this.windowManager = windowManager;
        Load();
    }

    public ObservableCollection<RoleModel> Roles { get; } = [];

    /// <summary>
    /// Delete is enabled by a selection or by any checked role, and the handler re-raises this when
    /// a check changes.
    /// </summary>
    private bool CanDelete => SelectedRole != null || Roles.Any(r => r.IsSelect);

    private void Load()
    {
        Roles.Clear();
        deletedRoles.Clear();
        // OrderId is the 1-based row number in ID order.
        int order = 1;
        foreach (Role role in dataContext.Orm.Select<Role>().ToList().OrderBy(r => r.ID))
        {
            // Built-in roles are marked default and their names are marked not editable.
            bool builtIn = role.ID < FirstRoleID;
            var model = new RoleModel
            {
                ID = role.ID,
                OrderId = order++,
                NameModel = role.Name,
                DefaultPageModel = role.DefaultPage,
                EnabledModel = role.Enabled,
                IsDefault = builtIn,
                IsNameEditable = !builtIn
            };
            model.PropertyChanged += Role_PropertyChanged;
            Roles.Add(model);
        }
    }

    [RelayCommand]
    private void Add()
    {
        // The next ID is one above the highest in the grid or in pending deletion, but at least
        // 100: IDs {1, 2, 100, 101} plus a deleted 102 give 103, while {1, 2} alone give 100, and
        // an empty grid gives 0 + 1, raised to 100.
        int id = Math.Max(FirstRoleID, Roles.Concat(deletedRoles).Select(r => r.ID).DefaultIfEmpty().Max() + 1);
        var model = new RoleModel
        {
            ID = id,
            OrderId = Roles.Count + 1,
            NameModel = "",
            DefaultPageModel = "",
            IsAddNew = true,
            EditedType = EditType.AddNew,
            IsDefault = false
        };
        model.PropertyChanged += Role_PropertyChanged;
        Roles.Add(model);
        SelectedRole = model;
    }

    /// <summary>
    /// Deletes the checked roles, or the selected one when none is checked.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanDelete))]
    private void Delete()
    {
        // Checked roles take precedence, and the selected role is used only when none is checked.
        var targets = Roles.Where(r => r.IsSelect).ToList();
        if (targets.Count == 0 && SelectedRole != null)
            targets.Add(SelectedRole);

        foreach (var role in targets)
        {
            // A built-in role is skipped with a message while the other targets still go.
            if (role.IsDefault)
            {
                windowManager.ShowMessage(string.Format(this["BuiltInRoleNotDeleted"], role.NameModel), this["Roles"]);
                continue;
            }
            // A role added since the last load is not in the table, so no user can have it and the
            // usage check is skipped.
            if (!role.IsAddNew && userService.VerifyRoleCitedbyId(role.ID))
            {
                windowManager.ShowMessage(string.Format(this["RoleInUse"], role.NameModel), this["Roles"]);
                continue;
            }
            Roles.Remove(role);
            // An unsaved new role simply leaves the grid; a stored one is marked removed and waits
            // for Save.
            if (!role.IsAddNew)
            {
                role.IsDelete = true;
                role.EditedType = EditType.Remove;
                deletedRoles.Add(role);
            }
        }
    }

    [RelayCommand]
    private void Save()
    {
        // One invalid name stops Save before anything is written.
        if (!Verify())
        {
            windowManager.ShowMessage(this["RoleNameInvalid"], this["Roles"]);
            return;
        }

        foreach (var role in Roles.Where(r => r.EditedType == EditType.AddNew))
        {
            dataContext.Orm.Insert(new Role { ID = role.ID, Name = role.NameModel, DefaultPage = role.DefaultPageModel, Enabled = role.EnabledModel })
                .ExecuteAffrows();
        }
        foreach (var role in Roles.Where(r => r.EditedType == EditType.Edited))
        {
            dataContext.Orm.Update<Role>()
                .Set(r => r.Name, role.NameModel)
                .Set(r => r.DefaultPage, role.DefaultPageModel)
                .Set(r => r.Enabled, role.EnabledModel)
                .Where(r => r.ID == role.ID)
                .ExecuteAffrows();
        }
        foreach (var role in deletedRoles)
            dataContext.Orm.Delete<Role>().Where(r => r.ID == role.ID).ExecuteAffrows();

        // Rebuilding from the table clears the pending deletions and starts the models over from
        // what was stored.
        Load();
        // The roles are read again after the writes, so receivers get what is now in the table.
        messenger.Send(new ValueChangedMessage<List<Role>>(dataContext.Orm.Select<Role>().ToList()), MessagingTokens.MessageRolesUpdated);
        windowManager.ShowMessage(this["SavedSuccessfully"], this["Roles"]);
    }

    public (bool, string) CanClose()
    {
        // With no pending deletions and every role unchanged, the window closes without asking.
        if (deletedRoles.Count == 0 && Roles.All(r => r.EditedType == EditType.NoChange))
            return (true, string.Empty);
        var result = windowManager.ShowMessage(this["UnsavedChanges"], this["Roles"], MessageViewType.YesNoCancelType);
        if (result == MessageViewResult.YesResult)
            Save();
        // Yes saves and closes, No closes and drops the changes, and Cancel keeps the window open.
        return (result != MessageViewResult.CancelResult, string.Empty);
    }

    /// <summary>
    /// Every role needs a name no other role has.
    /// </summary>
    private bool Verify()
    {
        // Every role is checked, so each bad name gets its own error, not just the first: "Admin"
        // and "admin" both get the duplicate error, a blank name gets the empty error, and a valid
        // name has its old error cleared.
        bool valid = true;
        foreach (var role in Roles)
        {
            if (string.IsNullOrWhiteSpace(role.NameModel))
            {
                role.SetNameModelError(this["RoleNameEmpty"]);
                valid = false;
            }
            else if (Roles.Count(r => string.Equals(r.NameModel, role.NameModel, StringComparison.OrdinalIgnoreCase)) > 1)
            {
                role.SetNameModelError(this["RoleNameDuplicated"]);
                valid = false;
            }
            else
            {
                role.ClearErrors(nameof(RoleModel.NameModel));
            }
        }
        return valid;
    }

    /// <summary>
    /// A check change re-evaluates Delete; an edit of name, default page or enabled moves a role
    /// from NoChange to Edited only, so a new role stays AddNew and is inserted rather than
    /// updated.
    /// </summary>
    private void Role_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        var role = (RoleModel)sender;
        if (e.PropertyName == nameof(RoleModel.IsSelect))
            DeleteCommand.NotifyCanExecuteChanged();
        else if (e.PropertyName is nameof(RoleModel.NameModel) or nameof(RoleModel.DefaultPageModel) or nameof(RoleModel.EnabledModel)
            && role.EditedType == EditType.NoChange)
            role.EditedType = EditType.Edited;
    }
}
