/*
 * Extension methods that turn a sequence into a list or observable collection through the mapper's
 * list mapping, so callers need not spell out the list type.
 */
using AutoMapper;
using System.Collections.Generic;

namespace Scada.Comm.Drivers.DrvOpcUa.View.Profiles
{
    public static class CollectionMapper
    {
        public static System.Collections.ObjectModel.ObservableCollection<TDestination> MapToObservable<TSource, TDestination>(
        this IMapper mapper,
        IEnumerable<TSource> source)
        {
            // Maps into a List first, then hands that list to the ObservableCollection
            // constructor, which copies its elements.
            return new System.Collections.ObjectModel.ObservableCollection<TDestination>(mapper.Map<List<TDestination>>(source));
        }

        public static List<TDestination> MapToList<TSource, TDestination>(
            this IMapper mapper,
            IEnumerable<TSource> source)
        {
            return mapper.Map<List<TDestination>>(source);
        }
    }
}
