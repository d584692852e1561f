namespace ServiceLayer.Interfaces;

public interface IUpdaterService
{
}
