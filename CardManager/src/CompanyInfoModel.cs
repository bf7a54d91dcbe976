/*
 * Holds a company's Domain, Logo and Name as text. Each setter returns early when the new value is
 * ordinally equal to the stored one, so bindings are notified only on a real change.
 */
using System;

namespace CardManager
{
	public class CompanyInfoModel : Models.Base.BaseModel
	{
		string _domain;
		public string Domain
		{
			get => _domain;
			set
			{
				if (String.Equals(_domain, value, StringComparison.Ordinal))
					return;

				_domain = value;
				// Each setter raises the change twice: once by string name, and once through the
				// lambda overload of BaseModel.
				OnPropertyChanged(nameof(Domain));
				OnPropertyChanged(() => Domain);
			}
		}

		string _logo;
		public string Logo
		{
			get => _logo;
			set
			{
				if (String.Equals(_logo, value, StringComparison.Ordinal))
					return;

				_logo = value;
				OnPropertyChanged(nameof(Logo));
				OnPropertyChanged(() => Logo);
			}
		}

		string _name;
		public string Name
		{
			get => _name;
			set
			{
				if (String.Equals(_name, value, StringComparison.Ordinal))
					return;

				_name = value;
				OnPropertyChanged(nameof(Name));
				OnPropertyChanged(() => Name);
			}
		}
	}
}
