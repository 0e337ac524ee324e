/*
 * Base type for dashboard problem entries, with a bindable title and text plus two abstract hooks:
 * one builds the problem's visual element and one reacts to user input.
 */
using GalaSoft.MvvmLight;
using System;
using System.Windows;

namespace Passwarden.App.AppServices.DashBoard.Problems
{
    public abstract class Problem: ViewModelBase
    {
        /// <summary>
        /// Default sizes for subclasses; the shown subclasses use FontSize for titles and FontSize
        /// minus 2 for body text.
        /// </summary>
        protected double FontSize = 14;
        protected double Width = 420d; 
        protected double Height = 90;

        private string title;
        private string text;

        public abstract FrameworkElement GenerateXamlCode();
       
        public abstract void Action(object param);
        public string Title
        {
            get => title;
            set => Set(ref title, value);
        }
        public string Text
        {
            get => text;
            set => Set(ref text, value);
        }
    }
}
