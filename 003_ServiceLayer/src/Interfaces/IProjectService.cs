namespace ServiceLayer.Interfaces;

public interface IProjectService
{
}
