/*
 * Keeps the full item list and shows one page of it. Each item on the page is passed through
 * DeepCloneByJson into CurrentPageItems, while CurrentPageOrigin keeps the source items and
 * NotInCurrentPageItems keeps everything else. Changing CurrentPage or PageSize rebuilds the page
 * through the generated change hooks.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Scada;
using System.Collections.ObjectModel;

namespace DrvLocalPersister.View.ViewModels;

public partial class PagedCollection<T> : ObservableObject
{
    private readonly List<T> _allItems = [];

    [ObservableProperty]
    private int currentPage = 1;

    [ObservableProperty]
    private int pageSize = 10;

    [ObservableProperty]
    private ObservableCollection<T> currentPageItems = new();

    public List<T> CurrentPageOrigin = [];

    public List<T>? NotInCurrentPageItems { get; set; }

    /// <summary>
    /// A ceiling over the count, so 25 items at size 10 give 3 pages, and 0 items give 0.
    /// </summary>
    public int TotalPages => (int)Math.Ceiling((double)_allItems.Count / PageSize);
    public int TotalCount => _allItems.Count;
    public IReadOnlyList<T> AllItems => _allItems.AsReadOnly();

    public void Load(IEnumerable<T> items, int pageIndex = 1, int? setSize = null)
    {
        _allItems.Clear();
        _allItems.AddRange(items);

        // Changed-value hooks fire only on a real change, so the explicit refresh below covers
        // reloading onto the same page. A new size then resets the page to 1, overriding
        // pageIndex.
        CurrentPage = pageIndex;
        if (setSize.HasValue) PageSize = setSize.Value;
        RefreshCurrentPageItems();
    }

    private void RefreshCurrentPageItems()
    {
        // Page 2 at size 10 skips 10 and takes items 11–20; a page past the end comes out empty.
        var items = _allItems
            .Skip((CurrentPage - 1) * PageSize)
            .Take(PageSize)
            .ToList();

        CurrentPageOrigin = items;

        // Except compares with default equality and yields distinct elements, so duplicates
        // outside the page collapse into one.
        NotInCurrentPageItems = _allItems.Except(items).ToList();

        CurrentPageItems.Clear();
        foreach (var item in CurrentPageOrigin)
        {
            CurrentPageItems.Add(item.DeepCloneByJson());
        }

        // Both are computed values, so they raise no notification of their own.
        OnPropertyChanged(nameof(TotalPages));
        OnPropertyChanged(nameof(TotalCount));
    }

    public void GoToPreviousPage()
    {
        if (CurrentPage > 1)
        {
            CurrentPage--;
        }
    }

    partial void OnCurrentPageChanged(int value) => RefreshCurrentPageItems();

    partial void OnPageSizeChanged(int value)
    {
        // If the page was already 1, no hook fires, hence the explicit refresh; otherwise the page
        // is rebuilt twice.
        CurrentPage = 1;
        RefreshCurrentPageItems();
    }
}
