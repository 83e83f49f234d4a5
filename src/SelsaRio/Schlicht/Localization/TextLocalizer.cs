/*
 * Puts localized text into a TextMeshPro or TextMeshProUGUI on this object or its children. It
 * subscribes to the language-update callback in Awake and to device changes while enabled. Both
 * paths end in UpdateText, which picks a key by whether a controller is connected, fetches the
 * text and description, and writes the text.
 */
using UnityEngine;
using SelsaRio.InputHandling;
using SelsaRio.Schlicht.Menu;
using SelsaRio.Schlicht.Localization;
using SelsaRio.Platform;
using TMPro;


namespace SelsaRio.Schlicht.Localization
{
	public class TextLocalizer : MonoBehaviour 
	{
		public string Key;
		public string currText;

		public string DescriptionKey = string.Empty;
		public string DescriptionText = string.Empty;

		public bool SpecifyKeyboardText;
		public bool SpecifyControllerText;
		public string KeyboardText;
		public string Controller;

		public TextMeshPro target;
		public TextMeshProUGUI targetU;
		private bool noController = true;

		void Awake()
		{
			// Localization.Instance must already be set when this Awake runs, or this throws.
			Localization.Instance.RegisterLocalizer(this);
			LoadTarets();
		}

		void Start()
		{
		}
		
		public void LoadTarets()
		{
			var targetFind = GetComponentInChildren<TextMeshPro>();
			if(targetFind)
			{
				target = targetFind;
			}
			else
			{
				targetU = GetComponentInChildren<TextMeshProUGUI>();
			}
			// With no Key set, the GameObject name serves as the text key.
			if(string.IsNullOrEmpty(Key))
			{
				Key = this.gameObject.name;
			}
		}

		void OnEnable ()
		{
			Bootstraper.Instance.InControlAdaptor.onDevicesChanged += UpdateControllerMode;
			UpdateControllerMode(Bootstraper.Instance.InControlAdaptor);
		}
	
		void OnDisable ()
		{
			Bootstraper.Instance.InControlAdaptor.onDevicesChanged -= UpdateControllerMode;	
		}

		void OnDestroy ()
		{
			Bootstraper.Instance.InControlAdaptor.onDevicesChanged -= UpdateControllerMode;	
			Localization.Instance.OnLanguageUpdate -= UpdateText;
		}
		
		public void UpdateControllerMode(InControlAdaptor adapter)
		{
			bool hasKeyboard, hasController;
			adapter.GetDeviceMix(out hasKeyboard, out hasController);
			noController = !hasController;
			UpdateText();
		}

		public void UpdateText()
		{
			// Unity reports destroyed components as null, so a callback reaching a destroyed
			// localizer returns here.
			if(this == null)
				return;
			
			var textKey = Key;
			if(noController && SpecifyKeyboardText)
			{
				textKey = KeyboardText;
			}
			else if(!noController && SpecifyControllerText)
			{
				textKey = Controller;
			}
			currText = Localization.Instance.GetText(textKey);

			var descriptionText = Localization.Instance.GetText(DescriptionKey, true);
			if(string.IsNullOrEmpty(descriptionText))
			{
				// Falls back to the key plus _INFO, e.g. Key PLAY looks up PLAY_INFO.
				// DescriptionText keeps its old value if neither lookup finds text.
				descriptionText = Localization.Instance.GetText(Key + "_INFO", true);
			}

			if(!string.IsNullOrEmpty(descriptionText))
			{
				DescriptionText = descriptionText;
			}


			if(currText != null)
			{
				PlatformIconFlipp iconFlipp = GetComponent<PlatformIconFlipp>();
				if(iconFlipp)
				{
					currText = iconFlipp.ExchangeIcons(currText);
				}

				if(target)
				{
					target.SetText(currText);
				}
				if(targetU)
				{
					targetU.SetText(currText);
				}
			}
		}
	}
}
