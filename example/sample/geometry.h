#pragma once

namespace geo
{
    class Vector
    {
    public:
        Vector(double x, double y) : x_(x), y_(y) {}
        double length() const;
        Vector scaled(double factor) const
        {
            return Vector(x_ * factor, y_ * factor);
        }

    private:
        double x_;
        double y_;
    };

    double sum_of_lengths(const Vector* vectors, int count);
}
