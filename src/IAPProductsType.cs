/// <summary>
/// The store's products; IAPProduct builds each store id from the name.
/// </summary>
public enum IAPProductsType
{
	energypass_quantity10,
	lifeline5050_quantity1,
	lifelineswap_quantity1,
	xpboost_quantity1
}
