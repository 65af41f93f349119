using LuggageBox.BasicStructure.Entities;

namespace LuggageBox.BasicStructure.Interfaces;

/// <summary>
/// Парсинг баркода и работа с посылками.
/// </summary>
public interface IParcelService
{
	/// <summary>
	/// Базовая функция создания посылки.
	/// </summary>
	/// <param name="parcel">parcel object</param>
	/// <returns>bool-статус задачи</returns>
	public Task<bool> CreateParcelBase(Parcel parcel);
	
	/// <summary>
	/// Метод снаружи обертка для создания посылки с действиями сопутстующими созданию
	/// </summary>
	/// <param name="parcel"></param>
	/// <returns>true or false execution</returns>
	public Task<bool> CreateParcel(Parcel parcel);
	
	/// <summary>
	/// Insert or update parcel funcion
	/// </summary>
	/// <param name="parcel">parcel object</param>
	/// <param name="markAsChanged">this value marks the parcel as changed</param>
	/// <returns>bool-статус задачи</returns>
	public Task<bool> InsertOrUpdate(Parcel parcel, bool markAsChanged = false);
	
	/// <summary>
	/// Update parcel funcion
	/// </summary>
	/// <param name="parcel">parcel object</param>
	/// <param name="markAsChanged">this value marks the parcel as changed</param>
	/// <returns>bool-статус задачи</returns>
	public Task<bool> Update(Parcel parcel, bool markAsChanged = false);
	
	/// <summary>
	/// Get parcel by boxId
	/// </summary>
	/// <param name="boxId"></param>
	/// <returns>parcel entity</returns>
	public Task<Parcel> GetParcelByBoxId(Guid boxId);
	
	/// <summary>
	/// Get all parcels
	/// </summary>
	/// <returns>IEnumerable<Parcel> collection</returns>
	public Task<IEnumerable<Parcel>> GetAllParcels();
	
	/// <summary>
	/// Delete parcel by parcelId
	/// </summary>
	/// <param name="parcelId"></param>
	/// <returns>true or false</returns>
	public Task<bool> DeleteParcel(Guid parcelId);
	
	/// <summary>
	/// Delete finished parcels
	/// </summary>
	/// <returns>true or false</returns>
	public Task<bool> DeleteFinishedParcels();
	
	/// <summary>
	/// Delete not changed parcels
	/// </summary>
	/// <returns>true or false</returns>
	public Task<bool> DeleteNotChangedParcels();
	
	/// <summary>
	/// Delete parcels by collection of parcel
	/// </summary>
	/// <param name="parcels">collection of parcels</param>
	/// <returns>true or false</returns>
	public Task<bool> DeleteSyncedParcels(IEnumerable<Parcel> parcels);
	
	
	//-----------------------------------ADDITIONAL FUNCTIONS
	
	
	/// <summary>
	/// Updates parcel item
	/// </summary>
	/// <param name="parcel"></param>
	/// <returns>true or false updated</returns>
	public Task<bool> UpdateParcelItem(ParcelItem parcel);

	/// <summary>
	/// Gets parcel item by box id 
	/// </summary>
	/// <param name="boxId"></param>
	/// <returns>parcel item</returns>
	public Task<ParcelItem> GetParcelItemByBoxId(Guid boxId);
	
	/// <summary>
	/// Marks parcel as changed
	/// </summary>
	/// <param name="parcelItem"></param>
	/// <returns>true or false updated</returns>
	public Task<bool> MarkAsChangedParcel(ChangedParcelModel parcelItem);
	
	/// <summary>
	/// Gets all changed parcels
	/// </summary>
	/// <returns>collection of parcels</returns>
	public Task<IEnumerable<Parcel>> GetAllChangedParcels();
	
	/// <summary>
	/// Recognize customer code 
	/// </summary>
	/// <param name="code"></param>
	/// <returns>recognized parcel</returns>
	public Task<Parcel> RecognizeCustomerCode(string code);
}
