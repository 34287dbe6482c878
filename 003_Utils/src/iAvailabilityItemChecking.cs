using System;
using System.Collections.Generic;

/// <summary>
/// An item sold only within its availability windows.
/// </summary>
public interface iAvailabilityItemChecking
{
	List<AvailabilityItem> AvailabilityItems { get; }

	bool AvailableInStore();
	bool AvailableInStoreAt(DateTime dateTime);
	bool AddAvailability(AvailabilityItem availabilityItem);
}
