/*
 * Gives bindable models data-annotation validation that WPF reads through INotifyDataErrorInfo.
 * Every property change starts Validate on a thread-pool task before the change is raised.
 * Validate reruns all attributes under a lock, drops entries for members that no longer fail,
 * replaces the message lists of members that do fail, and raises ErrorsChanged for each affected
 * member. GetErrors and HasErrors read the shared concurrent dictionary.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;
using Prism.Mvvm;

namespace SolbeTo.Internal
{
	// Base Viemodel for Validation Usage in Data-Entry Forms
	public class ValidatableModel : BindableBase, INotifyDataErrorInfo
	{
		protected override void OnPropertyChanged(PropertyChangedEventArgs args)
		{
			// The task is not awaited, so errors may update after the change notification, and
			// ErrorsChanged is raised off the UI thread.
			ValidateAsync();
			base.OnPropertyChanged(args);
		}

		#region INotifyDataErrorInfo members

		public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

		public void OnErrorsChanged(string propertyName)
		{
			ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
		}

		public IEnumerable GetErrors(string propertyName)
		{
			List<string> errorsForName;
			// A null property name returns null rather than object-level errors.
			if (propertyName == null)
				return null;
			_errors.TryGetValue(propertyName, out errorsForName);
			return errorsForName;
		}

		public bool HasErrors => _errors.Any(kv => kv.Value != null && kv.Value.Count > 0);

		#endregion

		readonly ConcurrentDictionary<string, List<string>> _errors = new ConcurrentDictionary<string, List<string>>();
		readonly object _lock = new object();

		public Task ValidateAsync()
		{
			return Task.Run(() => Validate());
		}

		public void Validate()
		{
			lock (_lock)
			{
				var validationContext = new ValidationContext(this, null, null);
				var validationResults = new List<ValidationResult>();
				// The final true checks every property attribute, not only Required ones.
				Validator.TryValidateObject(this, validationContext, validationResults, true);

				//clear previous _errors from tested _errors that are no longer present
				foreach (var kv in _errors.ToList())
				{
					// A key is removed when no result names it. For example, once Name becomes
					// valid, its messages go and ErrorsChanged fires for Name.
					if (validationResults.All(r => r.MemberNames.All(m => m != kv.Key)))
					{
						List<string> outLi;
						_errors.TryRemove(kv.Key, out outLi);
						OnErrorsChanged(kv.Key);
					}
				}

				//add new errors
				var q = from r in validationResults
						from m in r.MemberNames
						group r by m into g
						select g;

				foreach (var prop in q)
				{
					// Results are grouped by member, so a property with two failing attributes
					// gets both messages in one list.
					var messages = prop.Select(r => r.ErrorMessage).ToList();

					if (_errors.ContainsKey(prop.Key))
					{
						List<string> outLi;
						_errors.TryRemove(prop.Key, out outLi);
					}
					_errors.TryAdd(prop.Key, messages);
					OnErrorsChanged(prop.Key);
				}
			}
		}
	}
}
