/*
 * Searches the text of a PowerPoint presentation through Aspose.Slides, either for a literal
 * substring or for a regular expression. Both methods walk every slide's text frames, paragraphs
 * and portions in order and stop at the first portion that matches. The using declaration disposes
 * the presentation on every return.
 */
using Aspose.Slides;
using Aspose.Slides.Util;
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace PelvaDex
{
    public class PptAnalyzer
    {
        public bool TextExists(string fileName, string text)
        {
            // A null or empty file name or search text returns false without opening the file.
            if (string.IsNullOrEmpty(fileName) || string.IsNullOrEmpty(text))
                return false;

            using Presentation p = new Presentation(fileName);

            foreach (var slide in p.Slides)
            {
                var allTextBoxes = SlideUtil.GetAllTextBoxes(slide);

                foreach (var tf in allTextBoxes)
                {
                    foreach (var parag in tf.Paragraphs)
                    {
                        foreach (var por in parag.Portions)
                        {
                            // Contains is ordinal and case-sensitive, and each portion is tested
                            // on its own. Text split across portions, such as Hel and lo for
                            // Hello, is therefore not found.
                            if (por.Text.Contains(text))
                                return true;
                        }
                    }

                }
            }

            return false;
        }

        public bool RegexExists(string fileName, Regex pattern)
        {
            // Unlike TextExists, only the file name is checked here, not the pattern.
            if (string.IsNullOrEmpty(fileName))
                return false;

            using Presentation p = new Presentation(fileName);

            foreach (var slide in p.Slides)
            {
                var allTextBoxes = SlideUtil.GetAllTextBoxes(slide);

                foreach (var tf in allTextBoxes)
                {
                    foreach (var parag in tf.Paragraphs)
                    {
                        foreach (var por in parag.Portions)
                        {
                            // Every portion tested is written to the console before it is matched.
                            Console.WriteLine(por.Text);
                            if (pattern.IsMatch(por.Text))
                                return true;
                        }
                    }

                }
            }

            return false;
        }
    }

}
