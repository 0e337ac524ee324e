/*
 * A plain holder of a step's title, subtitle and arbitrary content object.
 */
namespace Passwarden.App.Models
{
    public class StepItem
    {
        public string Title { get; set; }

        public string SubTitle { get; set; }

        public object Content { get; set; }
    }
}
