/*
 * Holds one card image's bytes with an integer image kind, a caption and a default-image flag;
 * each setter stores and raises a change only when the value differs, and the full constructor
 * fills all four through those setters.
 */
using System;
using CardManager.Models.Base;

namespace CardManager.Models
{
    public class CardImageModel : BaseModel
    {
        byte[] _cardImage;
        public byte[] CardImage
        {
            get => _cardImage;
            set
            {
                // Arrays compare by reference here, so a new array with identical bytes still
                // counts as a change.
                if (Equals(CardImage, value))
                    return;
                _cardImage = value;
                OnPropertyChanged<byte[]>(nameof(CardImage));
            }
        }

        int _cardImageEnumInt;
        public int CardImageEnumInt
        {
            get => _cardImageEnumInt;
            set
            {
                if (_cardImageEnumInt == value)
                    return;
                _cardImageEnumInt = value;
                OnPropertyChanged<int>(nameof(CardImageEnumInt));
            }
        }

        bool _isDefaultImage;
        public bool IsDefaultImage
        {
            get => _isDefaultImage;
            set
            {
                if (_isDefaultImage == value)
                    return;
                _isDefaultImage = value;
                OnPropertyChanged<bool>(nameof(IsDefaultImage));
            }
        }

        string _imageText;
        public string ImageText
        {
            get => _imageText;
            set
            {
                // Case-insensitive: changing only the caption's case, say "front" to "Front", is
                // neither stored nor raised.
                if (string.Equals(_imageText, value, StringComparison.OrdinalIgnoreCase))
                    return;
                _imageText = value;
                OnPropertyChanged<string>(nameof(ImageText));
            }
        }

        public CardImageModel()
        {
        }

        /// <summary>
        /// Because the setters run, arguments equal to the defaults (null image, 0, null text,
        /// false) raise nothing on a fresh object.
        /// </summary>
        public CardImageModel(byte[] imageSource, int cardImageEnum, string imageText, bool isDefaultImage = false)
        {
            CardImage = imageSource;
            CardImageEnumInt = cardImageEnum;
            ImageText = imageText;
            IsDefaultImage = isDefaultImage;
        }
    }
}
