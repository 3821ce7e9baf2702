/*
 * Pages a list held in memory and exposes the current page for binding. Load replaces the full
 * list, and any change to CurrentPage or PageSize rebuilds the page through the generated change
 * hooks. Each rebuild keeps the original page items in CurrentPageOrigin, keeps the remainder in
 * NotInCurrentPageItems, and fills CurrentPageItems with JSON deep copies, so edits to the page do
 * not touch the stored list until they are written back.
 */
using System.Collections.ObjectModel;
using System.Text.Json;
using CommunityToolkit.Mvvm.ComponentModel;
using Scada;

namespace SelroTor.Models;

/// <summary>
/// 常规分页模型（用于任意集合）
/// </summary>
public partial class PageModel<T> : ObservableObject
{
    private readonly List<T> _allItems = [];
    [ObservableProperty] private int currentPage = 1;
    [ObservableProperty] private int pageSize = 10;
    [ObservableProperty] private ObservableCollection<T> currentPageItems = [];

    [ObservableProperty] private ObservableCollection<string> _PageSizeOptions;
    public List<T> CurrentPageOrigin = [];

    public List<T> NotInCurrentPageItems { get; set; }

    /// <summary>
    /// 23 items at size 10 gives 3 pages; an empty list gives 0.
    /// </summary>
    public int TotalPages => (int)Math.Ceiling(_allItems.Count / (double)PageSize);
    public int TotalCount => _allItems.Count;
    public IReadOnlyList<T> AllItems => _allItems.AsReadOnly();

    public void Load(IEnumerable<T> items, int pageIndex = 1, int? setSize = null)
    {
        _allItems.Clear();
        _allItems.AddRange(items);

        // The size is set first, since a new size goes back to page 1.
        if (setSize.HasValue)
        {
            PageSize = setSize.Value;
        }
        CurrentPage = pageIndex;
        
        // Called explicitly because assigning an unchanged CurrentPage raises no change hook and
        // so would not refresh.
        RefreshCurrentPageItems();
    }

    public void GoToPreviousPage()
    {
        if (CurrentPage > 1) CurrentPage--;
    }

    private void RefreshCurrentPageItems()
    {
        // Page 2 at size 10 skips 10 items and takes items 10 to 19; a page past the end yields an
        // empty page.
        var pageItems = _allItems.Skip((CurrentPage - 1) * PageSize).Take(PageSize).ToList();
        CurrentPageOrigin = pageItems;
        // Except compares with default equality and drops duplicates from the result.
        NotInCurrentPageItems = _allItems.Except(pageItems).ToList();


        CurrentPageItems.Clear();
        foreach (var item in CurrentPageOrigin)
        {
            var cloned = ScadaUtils.DeepCloneByJson(item);
            CurrentPageItems.Add(cloned);
        }


        OnPropertyChanged(nameof(TotalPages));
        OnPropertyChanged(nameof(TotalCount));
    }


    partial void OnCurrentPageChanged(int value)
    {
        RefreshCurrentPageItems();
    }

    partial void OnPageSizeChanged(int value)
    {
        // Resetting to page 1 may already refresh through OnCurrentPageChanged; the second call
        // then rebuilds the same page.
        CurrentPage = 1;
        RefreshCurrentPageItems();
    }
}
