/*
 * Single callback that takes the codes, names, texts and image attribution fields of a category
 * and a word.
 */
namespace TormeNia.Main
{
    public interface MyCategoryChooserInterface
    {

        void categoryChooserInterface(string category_code, string category_name, string word_code, string en, string hu, string image_url, string image_author);
    }

}
