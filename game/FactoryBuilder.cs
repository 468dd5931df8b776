/// <summary>
/// Builds a Factory by loading saved data under a key that includes the city type, then under a key
/// without it, and otherwise creating a new one. Every path then fills it with balance values
/// looked up by factory name before it is returned.
/// </summary>
public class FactoryBuilder
{
    public static Factory Instantiate(CityType type, string factoryName)
    {
        Factory factory = DataAccessManager.Deserialize<Factory>(type + "_Factory_" + factoryName + "_Data");
        if (factory == null)
            factory = DataAccessManager.Deserialize<Factory>("Factory_" + factoryName + "_Data");
        if (factory == null)
            factory = new Factory();

        factory.SetInfo(type, factoryName, BalanceDataManager.GetFactoryBaseTimeWithName(factoryName), BalanceDataManager.GetFactoryLevelupPriceCoefficientWithName(factoryName), BalanceDataManager.GetFactoryCategoryWithName(factoryName), BalanceDataManager.GetFactoryBaseRevenueWithName(factoryName), BalanceDataManager.GetFactoryManagerPrice(factoryName), BalanceDataManager.GetFactoryRequirementMoneyWithName(factoryName), BalanceDataManager.GetFactoryRequirementPopulationWithName(factoryName));
        return factory;
    }
}
