/*
 * Markup extension that turns {l Key} into a one-way binding to Translator.Instance[Key]. The
 * displayed text is refreshed whenever Translator.Invalidate is called.
 */
using System;
using System.Windows.Data;
using System.Windows.Markup;

namespace Draberia.Converters
{
    // 'l' stands for lowercase L
    public class l : MarkupExtension
    {
        [ConstructorArgument("Text")]
        public string Text { get; }

        public l(string text)
        {
            Text = text;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            Binding binding = new Binding();
            binding.Mode = BindingMode.OneWay;
            // The key goes inside brackets so the path addresses the Translator's string indexer.
            binding.Path = new System.Windows.PropertyPath("[" + Text + "]");
            binding.Source = Translator.Instance;

            return binding.ProvideValue(serviceProvider);
        }
    }
}
