// Stand-in for the Mapster package (not served for net48): only the members this project calls.
// Adapt copies same-named properties, then applies the maps and ignores set with NewConfig.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace Mapster
{
    public static class TypeAdapterConfig<TSource, TDestination>
    {
        public static TypeAdapterSetter<TSource, TDestination> NewConfig()
        {
            var setter = new TypeAdapterSetter<TSource, TDestination>();
            TypeAdapter.Rules[Tuple.Create(typeof(TSource), typeof(TDestination))] = setter;
            return setter;
        }
    }

    public abstract class TypeAdapterRule
    {
        internal readonly Dictionary<string, Func<object, object>> Maps = new Dictionary<string, Func<object, object>>();
        internal readonly HashSet<string> Ignored = new HashSet<string>();

        internal static string MemberName(LambdaExpression member)
        {
            var body = member.Body is UnaryExpression unary ? unary.Operand : member.Body;
            return ((MemberExpression)body).Member.Name;
        }
    }

    public class TypeAdapterSetter<TSource, TDestination> : TypeAdapterRule
    {
        public TypeAdapterSetter<TSource, TDestination> Map<TDestinationMember, TSourceMember>(
            Expression<Func<TDestination, TDestinationMember>> member, Expression<Func<TSource, TSourceMember>> source,
            Expression<Func<TSource, bool>> shouldMap = null)
        {
            var get = source.Compile();
            var when = shouldMap?.Compile();
            Maps[MemberName(member)] = s => when == null || when((TSource)s) ? (object)get((TSource)s) : TypeAdapter.Skip;
            return this;
        }

        public TypeAdapterSetter<TSource, TDestination> Map<TDestinationMember>(
            Expression<Func<TDestination, TDestinationMember>> member, string sourceMemberName)
        {
            var property = typeof(TSource).GetProperty(sourceMemberName);
            Maps[MemberName(member)] = s => property == null ? TypeAdapter.Skip : property.GetValue(s);
            return this;
        }

        public TypeAdapterSetter<TSource, TDestination> Map<TDestinationMember, TSourceMember>(
            Expression<Func<TDestination, TDestinationMember>> member, Expression<Func<TSourceMember>> source)
        {
            var get = source.Compile();
            Maps[MemberName(member)] = s => get();
            return this;
        }

        public TypeAdapterSetter<TSource, TDestination> Ignore(params Expression<Func<TDestination, object>>[] members)
        {
            foreach (var member in members)
                Ignored.Add(MemberName(member));
            return this;
        }
    }

    public static class TypeAdapter
    {
        internal static readonly object Skip = new object();
        internal static readonly Dictionary<Tuple<Type, Type>, TypeAdapterRule> Rules = new Dictionary<Tuple<Type, Type>, TypeAdapterRule>();

        public static TDestination Adapt<TDestination>(this object source)
        {
            if (source == null)
                return default(TDestination);
            var destination = Activator.CreateInstance<TDestination>();
            Rules.TryGetValue(Tuple.Create(source.GetType(), typeof(TDestination)), out var rule);
            foreach (var target in typeof(TDestination).GetProperties().Where(p => p.CanWrite))
            {
                if (rule != null && rule.Ignored.Contains(target.Name))
                    continue;
                object value;
                if (rule != null && rule.Maps.TryGetValue(target.Name, out var map))
                    value = map(source);
                else
                {
                    var from = source.GetType().GetProperty(target.Name);
                    if (from == null || !from.CanRead)
                        continue;
                    value = from.GetValue(source);
                }
                if (value == Skip)
                    continue;
                target.SetValue(destination, Convert(value, target.PropertyType));
            }
            return destination;
        }

        private static object Convert(object value, Type type)
        {
            if (value == null || type.IsInstanceOfType(value))
                return value;
            var underlying = Nullable.GetUnderlyingType(type) ?? type;
            return underlying.IsEnum ? Enum.ToObject(underlying, value) : System.Convert.ChangeType(value, underlying);
        }
    }
}
