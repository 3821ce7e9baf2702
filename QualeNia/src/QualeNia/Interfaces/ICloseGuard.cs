/*
 * Asks whether something may close, returning a flag and a string.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Scada.Admin.Interfaces;
using System.Windows.Controls;

namespace QualeNia.Interfaces;

public interface ICloseGuard
{
    (bool, string) CanClose();
}
