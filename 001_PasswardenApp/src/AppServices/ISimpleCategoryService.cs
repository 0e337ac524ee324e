/*
 * Keeps a list of SimpleCategoryPage views, framed by Initialize and UnInitialize calls.
 */
using System.Collections.Generic;
using Passwarden.App.Views;

namespace Passwarden.App.AppServices
{
    public interface ISimpleCategoryService
    {
        List<SimpleCategoryPage> SimpleCategoryPages { get; }

        void Initialize();

        void UnInitialize();
    }
}
