using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ContentService.Exceptions;
using ContentService.Interfaces;
using ContentService.Portable.Interfaces;

namespace ContentService.Controllers
{
    /// <summary>
    /// Marker of the service's controllers.
    /// </summary>
    public interface IController
    {
    }

    /// <summary>
    /// Base of the controllers over one repository: reads its entities and casts them to the model.
    /// </summary>
    public abstract class ControllerBase<TRepository, TModel, TEntity> : IController
        where TRepository : IRepository<TEntity>
        where TEntity : IEntity
    {
        protected readonly TRepository _repository;

        protected ControllerBase(TRepository repository)
        {
            _repository = repository;
        }

        protected abstract TModel Cast(TEntity entity);

        public virtual async Task<IEnumerable<TModel>> Get()
        {
            return (await _repository.GetAll()).Select(Cast).ToList();
        }

        public virtual async Task<TModel> Get(string id)
        {
            return Cast(await GetOrDie(id));
        }

        protected async Task<TEntity> GetOrDie(string id)
        {
            var entity = await _repository.Find(id);
            if (entity == null)
            {
                throw new NotFoundContentServiceException("{0} for an id (\"{1}\") could not be found", typeof(TEntity).Name, id);
            }
            return entity;
        }
    }
}
