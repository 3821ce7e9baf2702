/*
 * Declares an event a view model raises to request closing.
 */
using System;

namespace ScadaAdminPresentation.ViewModels.Interfaces
{
    public interface ICloseEvent
    {
        event EventHandler? CloseEvent;
    }
}
